/*
 * Rolls and launches a 2D physics body from player input over Unity networking. Each frame, the
 * local player's Update places the child pointer one unit from the body toward the object named
 * Cursor. It then sends the horizontal axis, the dash and jump presses and the pointer offset to
 * CmdMovement, which runs on the server's copy and applies torque, push, dash and jump there.
 * Collision callbacks re-arm jumping and dashing, while AirTimer, DashDampening and the dash flags
 * limit how often each move can repeat.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;

public class PlayerControl : NetworkBehaviour {


	private Transform pointer;
	public Rigidbody2D rigid;

	private float knockBackPower = 1;
	float torqueForce = 7, moveForce = 5, jumpForce = 400, dashForce = 3000;
	bool hasJumped;

	void Start () {
        rigid = this.gameObject.GetComponent<Rigidbody2D> ();
		pointer = transform.GetChild (0);
	}

	bool inAir = true, canDash = true, dashCoolDownFinished = true;
    // Update is called once per frame
    void Update()
    {
        if (!isLocalPlayer)
        {
            return;
        }
        pointer.position = transform.position;
        // LookRotation with forward as the view axis turns the pointer's up toward the cursor, so
        // the Translate below moves the pointer one unit in that direction.
        pointer.rotation = Quaternion.LookRotation(Vector3.forward, GameObject.Find("Cursor").transform.position - pointer.position);
        pointer.Translate(Vector2.up);

        CmdMovement(Input.GetAxis("Horizontal"), Input.GetButtonDown("Fire1"), Input.GetButtonDown("Jump"), pointer.position - transform.position);
    }

    void OnCollisionEnter2D(Collision2D col) {
		inAir = false;
		hasJumped = false;
		canDash = true;
	}

	void OnCollisionStay2D(Collision2D col) {}

	void OnCollisionExit2D(Collision2D col) {
		StartCoroutine (AirTimer ());
		hasJumped = false;
	}

	IEnumerator AirTimer(){
		yield return new WaitForSeconds (0.2f);
		inAir = true;
	}

	IEnumerator DashDampening(){
		rigid.drag = 10;
		float i = 0;
		// Drag falls from 10 to 0 as i grows by 1.5 per second, so it reaches 0 after about 0.67
		// s; the cooldown ends 0.5 s after that, roughly 1.17 s after the dash.
		while (rigid.drag > 0) {
			rigid.drag = Mathf.Lerp (10, 0, i);
			i += Time.deltaTime*1.5f;
			yield return null;
		}
		yield return new WaitForSeconds(.5f);
		dashCoolDownFinished = true;
	}

	void Dash(float power, Vector2 direction){
		
		canDash = false;
		dashCoolDownFinished = false;
		StartCoroutine (DashDampening ());
		this.rigid.AddForce (direction*power);
	}

    [Command]
    void CmdMovement(float horizontal, bool fire, bool jump, Vector2 direction)
    {
        if (Mathf.Abs(rigid.angularVelocity) < 500)
        {
            rigid.AddTorque(horizontal * torqueForce * -1, ForceMode2D.Force);
        }

        rigid.AddForce(horizontal * new Vector2(moveForce, 0), ForceMode2D.Force);

        if (fire && canDash && dashCoolDownFinished)
        {
            Dash(dashForce, direction);
        }

        if (!hasJumped && jump)
        {
            if (inAir)
            {
                hasJumped = true;
            }
            // Zeroing vertical speed first makes each jump the same height, whether the body was
            // rising or falling.
            rigid.velocity = new Vector2(rigid.velocity.x, 0);
            rigid.AddForce(new Vector2(0, jumpForce), ForceMode2D.Force);
        }
    }
}
