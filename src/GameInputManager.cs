/*
 * Turns local keyboard and mouse input into movement and action requests for the local player's
 * tank. GameInput holds one key binding set, and the four defaults are picked by
 * TanxContext.GameId. Each frame GameInputManager writes the movement direction, then decides per
 * action slot whether to act, aiming from the next fire position toward the mouse's ground point.
 * Flamer-style actions start once on press and are stopped on release. When client AI is enabled,
 * random directions and constant firing replace real input.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PELDADOR.Networking2;

public class GameInput
{
    public GameInput()
    {
        FireKeys = new List<KeyCode>();
    }

	/// <summary>
	/// Index into this array is TanxContext.GameId; the order of FireKeys matches action slots 0 to
	/// 3.
	/// </summary>
	public static GameInput[] DefaultInputSets = new GameInput[] {
		new GameInput()
		{
			Up = KeyCode.W,
			Down = KeyCode.S,
			Left = KeyCode.A,
			Right = KeyCode.D,
			FireKeys = new List<KeyCode>(){KeyCode.Mouse0, KeyCode.Mouse1, KeyCode.LeftShift, KeyCode.Space}
		},
		new GameInput()
		{
			Up = KeyCode.I,
			Down = KeyCode.K,
			Left = KeyCode.J,
			Right = KeyCode.L,
			FireKeys = new List<KeyCode>(){KeyCode.U, KeyCode.O, KeyCode.N, KeyCode.M}
		},
		new GameInput()
		{
			Up = KeyCode.Keypad8,
			Down = KeyCode.Keypad5,
			Left = KeyCode.Keypad4,
			Right = KeyCode.Keypad6,
			FireKeys = new List<KeyCode>(){KeyCode.Keypad7, KeyCode.KeypadEnter, KeyCode.Keypad1, KeyCode.Keypad2}
		},
		new GameInput()
		{
			Up = KeyCode.Alpha1,
			Down = KeyCode.Alpha2,
			Left = KeyCode.Alpha3,
			Right = KeyCode.Alpha4,
			FireKeys = new List<KeyCode>(){KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8}
		}
	};

    public KeyCode Up { get; set; }
    public KeyCode Down { get; set; }
    public KeyCode Left { get; set; }
    public KeyCode Right { get; set; }

    public List<KeyCode> FireKeys { get; set; }

	/// <summary>
	/// Sums one unit vector per held key and normalizes, so opposite keys cancel and Up plus Right
	/// gives about (0.707, 0, 0.707); with no keys held it stays zero.
	/// </summary>
	public Vector3 GetDirection()
	{
		Vector3 dir = new Vector3();

		if (Input.GetKey(Left))
		{
			dir = new Vector3(-1, 0, 0);
		}
		if (Input.GetKey(Right))
		{
			dir += new Vector3(1, 0, 0);
		}
		if (Input.GetKey(Up))
		{
			dir += new Vector3(0, 0, 1);
		}
		if (Input.GetKey(Down))
		{
			dir += new Vector3(0, 0, -1);
		}

		dir.Normalize();

		// Client AI overrides the keys with a random flat unit direction.
		if (GlobalSettings.Instance.EnableClientAI)
		{
			dir = Random.insideUnitSphere;
			dir.y = 0;
			dir.Normalize();
		}

		return dir;
	}

	/// <summary>
	/// Index must be 0 to 3 for the default sets, or the list access throws.
	/// </summary>
	public bool GetFireDown(int index)
	{
		return Input.GetKeyDown(FireKeys[index]);
	}

	public bool GetFireUp(int index)
	{
		return Input.GetKeyUp(FireKeys[index]);
	}

	public bool GetFire(int index)
	{
		return Input.GetKey(FireKeys[index]);
	}
}

public class GameInputManager : NetworkBehaviour
{
    public TanxContext TanxContext;

    /// <summary>
    /// Looked up again on every access; null while the local player object does not exist.
    /// </summary>
    public CharacterMovement CharacterMovement {
        get
        {
            if (!TanxContext.tanxController.MyPlayerGameObject)
                return null;

            return  TanxContext.tanxController.MyPlayerGameObject.GetComponent<CharacterMovement>();
        }
	}

	public bool StartFakeClicks;

	private bool _DiableInput;
	/// <summary>
	/// Setting this also sets the movement's MovementEnabled to the opposite value, when a local
	/// player exists.
	/// </summary>
	public bool DisableInput {
		get { return _DiableInput; }
		set { if (CharacterMovement) CharacterMovement.MovementEnabled.Value = !value;  _DiableInput = value; }
	}

	/// <summary>
	/// A value of 1 in a slot makes Update ignore that action slot.
	/// </summary>
	public int[] DisabledActionKeys = new int[4];

	/// <summary>
	/// Requires a local player, since it reads through CharacterMovement.
	/// </summary>
	public Camera GameCamera {
		get { return CharacterMovement.gameObject.GetComponent<Attributes>().TanxController.tanxContext.ContextCamera; }
	}

    void Start()
    {
		DisableInput = false;
		StartFakeClicks = true;
	}

	int selectedAction = -1;
	void Update()
	{
		if(CharacterMovement == null || DisableInput == true || TanxContext.ActionsEnabled.Value == false)
		{
			return;
		}

		// The direction is written before the death check, so it is still updated while dead or
		// disabled.
		CharacterMovement.ChosenDirection.Value = GameInput.DefaultInputSets[TanxContext.GameId].GetDirection();

		// The first frame with a player registers this manager on it and re-enables input.
		if(!CharacterMovement.InputManager)
		{
			CharacterMovement.InputManager = this;
			DisableInput = false;
		}

		if (CharacterMovement.gameObject.GetComponent < Attributes >().Died.Value || CharacterMovement.gameObject.GetComponent<Attributes>().IsDisabled.Value)
        {
			return;
        }

		Actor localActor = CharacterMovement.GetComponent<Actor>();

		if (!localActor) return;

		for (int index = 0; index < 4; index++)
		{
			if(DisabledActionKeys[index] == 1) continue;
			// Slots past the actor's action count are skipped, so actors with fewer than four
			// actions work.
			if(localActor.Actions.Count <= index) continue;
			KeyCode key = GameInput.DefaultInputSets[TanxContext.GameId].FireKeys[index];

			selectedAction = index;

			// On a fresh press, a null action in this slot skips the slot for this frame.
			if (Input.GetKeyDown(key) || GlobalSettings.Instance.EnableClientAI)
			{
			    if (localActor.Actions[index] == null)
				{
					continue;
				}
			}

			bool isFakeClick = false;
			
			// A pending FakePlayer click counts like a held key and is cleared only once CanAct
			// passes.
			if (localActor.GetComponent<FakePlayer>() && localActor.GetComponent<FakePlayer>().FakePlayerClicks[index]) {
				isFakeClick = true;
			}

			if (Input.GetKey(key) || isFakeClick || GlobalSettings.Instance.EnableClientAI)
			{
				if (!localActor.CanAct(index))
					continue;

				if (localActor.GetComponent<FakePlayer>())
				{
					localActor.GetComponent<FakePlayer>().FakePlayerClicks[index] = false;
				}

				GameObject mousedOverObject = GetMousedOverObject(GameCamera, GameCamera.cullingMask);

				// Aims from the next fire position toward the ground point under the mouse; the
				// vertical part is zeroed below.
				Vector3 fireDir = (GetGroundedMousePoint(GameCamera) - localActor.GetNextFirePos()).normalized;

				if (GlobalSettings.Instance.EnableClientAI)
				{
					Vector2 inCircle = Random.insideUnitCircle;
					fireDir = new Vector3(inCircle.x, 0, inCircle.y);
				}

				fireDir.y = 0;

				NetworkBehaviour netTarget = null;

				if (mousedOverObject != null)
				{
					netTarget = mousedOverObject.GetComponent<NetworkBehaviour>();
				}

				// Flamer actions act once and set Expending, so holding the key does not repeat
				// Act. Releasing the key tells the server and clears Expending.
				if (localActor.Actions[index].FlamerMechanics)
                {
					if (!localActor.ActionSlots[index].Value.Expending.Value)
					{
						localActor.ActionSlots[index].Value.Expending.Value = true;
						localActor.Act(selectedAction, netTarget, fireDir);
					}
                }
                else
                {
					localActor.Act(selectedAction, netTarget, fireDir);
				}
			}

			if (Input.GetKeyUp(key) || GlobalSettings.Instance.EnableClientAI)
			{
				if (localActor.Actions.Count > index && localActor.Actions[index] != null)
				{
					if(localActor.Actions.Count > index)
					{
						if (localActor.Actions[index].FlamerMechanics)
						{
							localActor.TanxContext.SendRemoveFromFlamerListToServer(localActor, index);
							localActor.ActionSlots[index].Value.Expending.Value = false;
						}
					}
				}
			}
		}
	}

	

	 /// <summary>
	 /// Returns the nearest object hit by a ray through the mouse position, up to 100000 units and
	 /// limited to layerMask, or null when nothing is hit.
	 /// </summary>
	 public static GameObject GetMousedOverObject(Camera camera, int layerMask)
	 {
		Ray cameraRay = camera.ScreenPointToRay(Input.mousePosition);
		RaycastHit[] hits = Physics.RaycastAll(cameraRay, 100000, layerMask);
		if (hits.Length == 0)
			return null;
		return hits.OrderBy(hit => hit.distance).First().collider.gameObject;
	}


	/// <summary>
	/// The three points span the horizontal plane y = groundHeight, and the mouse ray is followed
	/// to where it meets that plane; for example, with 0 it gives a point on the ground at height
	/// zero.
	/// </summary>
	public static Vector3 GetGroundedMousePoint(Camera camera, float groundHeight = 0.0f)
	{
		Ray cameraRay = camera.ScreenPointToRay(Input.mousePosition);
		Vector3 p1 = new Vector3 { x = 1, y = groundHeight };
		Vector3 p2 = new Vector3 { z = 1, y = groundHeight };
		Vector3 p3 = new Vector3 { y = groundHeight };

		Plane plane = new Plane(p1, p2, p3); float enter = 0.0f;

		plane.Raycast(cameraRay, out enter);
		return cameraRay.GetPoint(enter);
	}
}
