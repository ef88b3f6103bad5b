/*
 * Moves a networked 2D player body and keeps remote copies in step with it. On the owning client,
 * Update reads input, applies torque, push, dash and jump at once, and records them in fields.
 * OnPhotonSerializeView sends those fields with the current pose, then clears the one-shot dash
 * and jump flags. On other clients the same fields are received, Update replays them as forces,
 * and PositionUpdate with LerpPosition eases the body toward the received pose. LerpPosTimer
 * pauses that easing for half a second after a replayed dash or jump, or a collision with another
 * player, so the physics impulse is not pulled back.
 */
using System.Collections;
using UnityEngine;

public class PlayerMovement : Photon.PunBehaviour, IPunObservable
{
    public static string userName;

    //input values
    private float HorizontalAxis;
    bool isJumping, isDashing;

    //forces
    static float knockbackPower = 1;
    /// <summary>
    /// Static, so every player instance shares the same force values.
    /// </summary>
    static float torqueForce = 7, moveForce = 5, jumpForce = 400, dashForce = 3000;

    //positioning
    private Transform pointer;
    [SerializeField]
    float lerpRate;
    public Vector2 realPos;
    public Quaternion realRot;

    //component objects
    Rigidbody2D rigid;


    bool inAir = true, canDash = true, dashCoolDownFinished = true, hasJumped;
    bool doneLerping = true, lerpingPos = true;
    Vector2 moveDirection, dashDirection;

    void Start()
    {
        // Overrides any value set for lerpRate in the Inspector.
        lerpRate = 5;
        StartCoroutine(PositionUpdate());
        pointer = transform.GetChild(0);
        rigid = GetComponent<Rigidbody2D>();
    }


    void Update()
    {
        if (!photonView.isMine)
        { //If the user is not Me
            if (Mathf.Abs(rigid.angularVelocity) < 500) { 
                rigid.AddTorque(HorizontalAxis * torqueForce * -1, ForceMode2D.Force);
            }

            rigid.AddForce(moveDirection, ForceMode2D.Force);

            if (isDashing)
            {
                isDashing = false;
                StartCoroutine(LerpPosTimer());
                Dash(dashForce, dashDirection);
            }

            if (isJumping)
            {
                isJumping = false;
                StartCoroutine(LerpPosTimer());
                rigid.velocity = new Vector2(rigid.velocity.x, 0);
                rigid.AddForce(new Vector2(0, jumpForce), ForceMode2D.Force);
            }
            isJumping = false;
            isDashing = false;
        }
        else
        {
            pointer.position = transform.position;
            // Turns the pointer's up toward the Cursor object, so the Translate below puts it one
            // unit from the body in that direction.
            pointer.rotation = Quaternion.LookRotation(Vector3.forward, GameObject.Find("Cursor").transform.position - pointer.position);
            pointer.Translate(Vector2.up);

            HorizontalAxis = Input.GetAxis("Horizontal");

            if (Mathf.Abs(rigid.angularVelocity) < 500)
            {
                rigid.AddTorque(HorizontalAxis * torqueForce * -1, ForceMode2D.Force);
            }

            moveDirection = Input.GetAxis("Horizontal") * new Vector2(moveForce, 0);
            rigid.AddForce(moveDirection, ForceMode2D.Force);

            if (Input.GetButtonDown("Fire1") && canDash && dashCoolDownFinished)
            {
                // The pointer sits one unit from the body, so the dash pushes with about 3000
                // along the aim direction, whatever the cursor distance.
                dashDirection = pointer.transform.position - transform.position;
                isDashing = true;
                Dash(dashForce, dashDirection);
            }

            if (!hasJumped && Input.GetButtonDown("Jump"))
            {
                isJumping = true;
                // A jump from the ground leaves hasJumped false, so one more jump is allowed once
                // airborne; only an airborne jump sets it.
                if (inAir)
                {
                    hasJumped = true;
                }
                rigid.velocity = new Vector2(rigid.velocity.x, 0);
                rigid.AddForce(new Vector2(0, jumpForce), ForceMode2D.Force);
            }
        }
    }


    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        { //If sending data
            stream.SendNext(realPos);
            stream.SendNext(realRot);

            stream.SendNext(moveDirection);
            stream.SendNext(HorizontalAxis);

            stream.SendNext(dashDirection);

            stream.SendNext(isDashing);
            stream.SendNext(isJumping);

            // Cleared after sending, so each press goes out in only one update.
            isJumping = false;
            isDashing = false;

        }
        else
        { //If recieving data
            // Values must be read in the exact order they were written above.
            realPos = (Vector2)stream.ReceiveNext();
            realRot = (Quaternion)stream.ReceiveNext();

            moveDirection = (Vector2)stream.ReceiveNext();
            HorizontalAxis = (float)stream.ReceiveNext();

            dashDirection = (Vector2)stream.ReceiveNext();

            isDashing = (bool)stream.ReceiveNext();
            isJumping = (bool)stream.ReceiveNext();

        }
    }

    void Dash(float power, Vector2 direction)
    {

        canDash = false;
        dashCoolDownFinished = false;
        StartCoroutine(DashDampening());
        this.rigid.AddForce(direction * power);
    }
    IEnumerator DashDampening()
    {
        rigid.drag = 10;
        float i = 0;
        while (rigid.drag > 0)
        {
            rigid.drag = Mathf.Lerp(10, 0, i);
            i += Time.deltaTime * 1.5f;
            yield return null;
        }
        yield return new WaitForSeconds(.5f);
        dashCoolDownFinished = true;
    }
    IEnumerator AirTimer()
    { //Gives a slight delay in registering player as inAir to prevent double jumping
        yield return new WaitForSeconds(.2f);
        inAir = true;
    }



    IEnumerator LerpPosition()
    {
        while (new Vector2(transform.position.x, transform.position.y) != realPos && lerpingPos)
        {
            // Each frame covers lerpRate times deltaTime of the remaining gap, about 8% at 60 fps
            // with lerpRate 5. realPos is read on every pass, so newly received targets are
            // followed.
            transform.position = Vector2.Lerp(transform.position, realPos, lerpRate*Time.deltaTime);
            transform.rotation = Quaternion.Lerp(transform.rotation, realRot, lerpRate * Time.deltaTime);
            yield return null;
        }
        doneLerping = true;
        Debug.Log("Done Lerping");
    }
    IEnumerator PositionUpdate()
    {
        while (true)
        {
            // The owner publishes its pose each fixed step; a remote copy starts LerpPosition only
            // when none is running, as doneLerping guards.
            if (photonView.isMine)
            {
                realPos = transform.position;
                realRot = transform.rotation;
            }
            else if (lerpingPos && doneLerping)
            {
                doneLerping = false;
                StartCoroutine(LerpPosition());
            }
            yield return new WaitForFixedUpdate();
        }
    }
    /// <summary>
    /// Overlapping calls do not extend the pause: with timers started at 0 s and 0.3 s, the first
    /// turns syncing back on at 0.5 s.
    /// </summary>
    IEnumerator LerpPosTimer()
    {
        lerpingPos = false;
        Debug.Log("Disabled Position Syncronization for " + gameObject.name);
        yield return new WaitForSeconds(.5f);
        lerpingPos = true;

        Debug.Log("Enabled Position Syncronization for " + gameObject.name);
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        inAir = false;
        hasJumped = false;
        canDash = true;
        // Only remote copies pause syncing, and only when hitting another object tagged Player.
        if (!photonView.isMine && col.gameObject.tag == "Player")
        {
            StartCoroutine(LerpPosTimer());
        }
    }

    void OnCollisionExit2D(Collision2D col)
    {
        StartCoroutine(AirTimer());
        hasJumped = false;
    }
}
