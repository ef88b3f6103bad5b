/*
 * Declares the option enums, constant keys and two interfaces that the networking scripts share;
 * nothing here runs any logic.
 */
using UnityEngine;
using System;

public enum AuthModeOption {
Auth,
AuthOnce,
AuthOnceWss
}
public enum CharacterState {
Idle = 0,
Walking = 1,
Trotting = 2,
Running = 3,
Jumping = 4
}
public enum ConnectionState {
Disconnected,
Connecting,
Connected,
Disconnecting,
InitializingApplication
}
/// <summary>
/// Byte keys for the encryption parameters, numbered 0 to 2.
/// </summary>
public static class EncryptionDataParameters {
public const byte Mode = 0;
public const byte Secret1 = 1;
public const byte Secret2 = 2;
}
public enum EncryptionMode {
PayloadEncryption,
DatagramEncryption = 10
}
/// <summary>
/// Objects implementing this get OnPhotonSerializeView to write or read their state; the reader
/// must take values in the same order the writer sent them.
/// </summary>
public interface IPunObservable {
void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
/// <summary>
/// Lets object creation and removal by prefab id be routed through a custom pool.
/// </summary>
public interface IPunPrefabPool
{
GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
void Destroy(GameObject gameObject);
}
public enum JoinMode : byte
{
Default,
CreateIfNotExists,
JoinOrRejoin,
RejoinOnly
}
internal enum JoinType
{
CreateRoom,
JoinRoom,
JoinRandomRoom,
JoinOrCreateRoom
}
public enum LobbyType : byte {
Default,
SqlLobby = 2,
AsyncRandomLobby = 3
}
public enum MatchmakingMode : byte
{
FillRoom,
SerialMatching,
RandomMatching
}
public enum OnSerializeRigidBody
{
OnlyVelocity,
OnlyAngularVelocity,
All
}
public enum OnSerializeTransform
{
OnlyPosition,
OnlyRotation,
OnlyScale,
PositionAndRotation,
All
}
public enum OwnershipOption
{
Fixed,
Takeover,
Request
}
public enum PhotonLogLevel
{
ErrorsOnly,
Informational,
Full
}
public enum PickupCharacterState {
Idle = 0,
Walking = 1,
Trotting = 2,
Running = 3,
Jumping = 4
}
/// <summary>
/// As a flags enum, GameAndActor is Game combined with Actor: 1 | 2 = 3.
/// </summary>
[Flags]
public enum PropertyTypeFlag : byte {
None = 0,
Game = 1,
Actor = 2,
GameAndActor = 3
}
public enum ReceiverGroup : byte {
Others = 0,
All = 1,
MasterClient = 2
}
public enum ServerConnection {
MasterServer,
GameServer,
NameServer
}
public enum ViewSynchronization
{
Off,
ReliableDeltaCompressed,
Unreliable,
UnreliableOnChange
}
namespace ExitGames.Client.GUI {
public enum GizmoType
{
WireSphere,
Sphere,
WireCube,
Cube
}
}
