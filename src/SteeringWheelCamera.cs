using UnityEngine;

public partial class SteeringWheelCamera : MonoBehaviour
{
	InputManager InputComponent;
	public float sensitivityAmt = 4.0f;
	//Minimum yaw of the camera.
	public float minimumX = -360F;
	//Maximum yaw of the camera.
	public float maximumX = 360F;
	//Minumum pitch of the camera.
	[Tooltip("Minumum pitch of camera for mouselook.")]
	public float minimumY = -85F;
	//Maximum pitch of the camera.
	[Tooltip("Maximum pitch of camera for mouselook.")]
	public float maximumY = 85F;
	[Tooltip("Smooth speed of camera angles for mouse look.")]
	public float smoothSpeed = 0.35f;

	[HideInInspector]
	public float rotationX = 0.0f;
	[HideInInspector]
	public float rotationY = 0.0f;
	[Tooltip("镜头锁定时候X轴的活动角度限制KT")]
	public float LimitX = 30;
	[Tooltip("镜头锁定时候Y轴的活动角度限制KT")]
	public float LimitY = 30;
	[HideInInspector]
	public float inputY;
	[HideInInspector]
	public float horizontalDelta;
	[HideInInspector]
	public float playerMovedTime;
	[HideInInspector]
	public Transform myTransform;
	[HideInInspector]
	public float recoilX = 0;
	[HideInInspector]
	public float recoilY = 0;
	
	[HideInInspector]
	public bool dzAiming;
	[Tooltip("Reverse vertical input for mouselook.")]
	public bool invertVerticalLook;

	[HideInInspector]
	public bool thirdPerson;

	[HideInInspector]
	public bool tpIdleCamRotate;
	public Transform Target;
	
	 bool CanChangeDir;
	 bool FouceTarget;
	 float FouceTimer;
	 Quaternion originalRotation, xQuaternion, yQuaternion;

	void Start(){
		FouceTarget = true;
		InputComponent = InputManager.Instance;
		myTransform = transform;
		//Save the original camera rotation.
		originalRotation = Quaternion.Euler(myTransform.transform.eulerAngles.x, myTransform.transform.eulerAngles.y, 0);

		// Kept so SetDirction can restore the free-look bounds after a target lock has narrowed
		// them to LimitX and LimitY.
		minimumXOri = minimumX;
		maximumXOri = maximumX;
		minimumYOri = minimumY;
		maximumYOri = maximumY;
	}

	//Restores the saved original camera rotation.
	public void ResetRotation(){
		if (myTransform)
			myTransform.rotation = originalRotation;
	}
	float minimumXOri;
	float maximumXOri;
	float minimumYOri;
	float maximumYOri;
	void Update(){

		
		
		//Don't do anything if timescale is zero.
		if (Time.timeScale > 0 && Time.smoothDeltaTime > 0 &&!Global.code.OnGUI){
			
			if (Target == null)
			{
				// CanChangeDir is set while a target is focused. On the first free-look frame
				// after that, the view is rebased on the current rotation with the original
				// bounds.
				if (CanChangeDir)
				{
					SetDirction();
					CanChangeDir = false;
				}
				//Store our current horizontal angle.
				horizontalDelta = rotationX;
				// Read every frame so a changed setting applies at once; a setting of 4 gives 1
				// degree per unit of look input.
				sensitivityAmt = Mainframe.code.SettingManager.MouseSensitivity * 0.25f;
				if (!dzAiming)
				{
					rotationX += (InputComponent.LookX) * sensitivityAmt * Time.timeScale;

					if (!invertVerticalLook)
					{
						rotationY += (InputComponent.LookY) * sensitivityAmt * Time.timeScale;
					}
					else
					{
						rotationY -= (InputComponent.LookY) * sensitivityAmt * Time.timeScale;
					}
				}
				//reset recoil if we would be out of bounds trying to apply it to rotation.
				if ((maximumY) - (InputComponent.LookY) * sensitivityAmt * Time.timeScale < recoilY)
				{
					rotationY += recoilY;
					recoilY = 0;
				}

				if ((maximumX) - (InputComponent.LookX) * sensitivityAmt * Time.timeScale < recoilX)
				{
					rotationX += recoilX;
					recoilX = 0;
				}

				//Keep our new rotations within looking bounds.
				rotationX = ClampAngle(rotationX, minimumX, maximumX);
				// Free-look X is clamped without the recoil offset, unlike the target branch.
				rotationY = ClampAngle(rotationY, minimumY - recoilY, maximumY - recoilY);
				//Keep our input y so that we can animate the aim pose for third person.
				inputY = rotationY + recoilY;
				//Quaternion representing the horizontal rotation of the camera.
				xQuaternion = Quaternion.AngleAxis(rotationX + recoilX, Vector3.up);
				//Quaternion representing vertical rotation of the camera.
				yQuaternion = Quaternion.AngleAxis(rotationY + recoilY, -Vector3.right);

				horizontalDelta = Mathf.DeltaAngle(horizontalDelta, rotationX);
				
				//if this script is being used for first person.
				if (!thirdPerson)
				{
					//If the player hasn't moved in the last 0.1 seconds then lerp camera to target rotation, else instantly go to it.
					if (playerMovedTime + 0.1f < Time.time)
					{
						// At 60 fps and timeScale 1 the factor is 0.35 times 1/60 times 60, so
						// 0.35 of the remaining turn per frame. The outer timeScale check keeps
						// this division away from zero.
						myTransform.rotation = Quaternion.Slerp(myTransform.rotation, originalRotation * xQuaternion * yQuaternion, (smoothSpeed * Time.smoothDeltaTime * 60) / Time.timeScale);
					}
					else
					{
						myTransform.rotation = originalRotation * xQuaternion * yQuaternion;
					}


					// Drops any roll the quaternion product introduced.
					myTransform.rotation = Quaternion.Euler(myTransform.rotation.eulerAngles.x, myTransform.rotation.eulerAngles.y, 0);
				}
			}
			else
			{
				// With no look input the camera eases toward the target while FouceTarget holds,
				// and marks that the next input must rebase the view.
				if (InputComponent.LookX == 0 && InputComponent.LookY == 0)
				{
					if (FouceTarget)
					{
						myTransform.rotation = Quaternion.Lerp(myTransform.rotation, Quaternion.LookRotation(Target.transform.position - this.transform.position), Time.deltaTime * 5);
						CanChangeDir = true;
					}
				}
				else
				{

					// First input after focusing: the current rotation becomes the origin and the
					// look range shrinks to plus or minus LimitX and LimitY.
					if (CanChangeDir)
					{
						SetDirction(true);
						CanChangeDir = false;
					}

					//Store our current horizontal angle.
					horizontalDelta = rotationX;
					sensitivityAmt = Mainframe.code.SettingManager.MouseSensitivity * 0.25f;
					if (!dzAiming)
					{
						rotationX += (InputComponent.LookX) * sensitivityAmt * Time.timeScale;

						if (!invertVerticalLook)
						{
							rotationY += (InputComponent.LookY) * sensitivityAmt * Time.timeScale;
						}
						else
						{
							rotationY -= (InputComponent.LookY) * sensitivityAmt * Time.timeScale;
						}
					}
					//reset recoil if we would be out of bounds trying to apply it to rotation.
					if ((maximumY) - (InputComponent.LookY) * sensitivityAmt * Time.timeScale < recoilY)
					{
						rotationY += recoilY;
						recoilY = 0;
					}

					if ((maximumX) - (InputComponent.LookX) * sensitivityAmt * Time.timeScale < recoilX)
					{
						rotationX += recoilX;
						recoilX = 0;
					}

					//Keep our new rotations within looking bounds.
					rotationX = ClampAngle(rotationX, minimumX - recoilX, maximumX - recoilX);
					rotationY = ClampAngle(rotationY, minimumY - recoilY, maximumY - recoilY);
					//Keep our input y so that we can animate the aim pose for third person.
					inputY = rotationY + recoilY;
					//Quaternion representing the horizontal rotation of the camera.
					xQuaternion = Quaternion.AngleAxis(rotationX + recoilX, Vector3.up);
					//Quaternion representing vertical rotation of the camera.
					yQuaternion = Quaternion.AngleAxis(rotationY + recoilY, -Vector3.right);

					horizontalDelta = Mathf.DeltaAngle(horizontalDelta, rotationX);

					//if this script is being used for first person.
					if (!thirdPerson)
					{
						//If the player hasn't moved in the last 0.1 seconds then lerp camera to target rotation, else instantly go to it.
						if (playerMovedTime + 0.1f < Time.time)
						{
							myTransform.rotation = Quaternion.Slerp(myTransform.rotation, originalRotation * xQuaternion * yQuaternion, (smoothSpeed * Time.smoothDeltaTime * 60) / Time.timeScale);
						}
						else
						{
							myTransform.rotation = originalRotation * xQuaternion * yQuaternion;
						}


						myTransform.rotation = Quaternion.Euler(myTransform.rotation.eulerAngles.x, myTransform.rotation.eulerAngles.y, 0);
					}
					// Look input suspends focusing on the target.
					FouceTarget = false;
				}

				if (!FouceTarget)
				{
					// The timer counts from the first frame FouceTarget went false, not from the
					// last input, so focus can resume less than a second after input stops.
					FouceTimer += Time.deltaTime;
					if (FouceTimer > 1)
					{
						FouceTarget = true;
						this.FouceTimer = 0;
					}
				}
			}
		}
	}
	public void SetTarget(Transform target)
	{
		// A null target leaves FouceTarget as it is, and Update falls back to free look.
		if(target != null)
		{
			FouceTarget = true;
        }
		Target = target;
	}

	 /// <summary>
	 /// Rebases the view on the current rotation and clears accumulated angles and recoil, so the
	 /// next look input starts from zero.
	 /// </summary>
	 void SetDirction(bool SetAngel = false)
	{
		originalRotation = this.transform.rotation;
		rotationX = 0; recoilX = 0; rotationY = 0; recoilY = 0;
		if (SetAngel)
		{			
			minimumX = -LimitX;
			minimumY = -LimitY;
			maximumX = LimitX;
			maximumY = LimitY;
		}
		else
		{
			minimumX = minimumXOri;
			maximumX = maximumXOri;
			minimumY = minimumYOri;
			maximumY = maximumYOri;
		}
		
	}

	//Clamp function that takes rotation angles.
	public static float ClampAngle(float angle, float min, float max){
		// The C# remainder keeps the sign: 370 becomes 10 and -370 becomes -10 before clamping to
		// min..max.
		angle = angle % 360;
		if ((angle >= -360F) && (angle <= 360F)){
			if (angle < -360F)
			{
				angle += 360F;
			}
			if (angle > 360F)
			{
				angle -= 360F;
			}
		}
		return Mathf.Clamp(angle, min, max);
	}
}
