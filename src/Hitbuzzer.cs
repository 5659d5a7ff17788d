/*
 * Detects presses on a 3D object named Buzzer, using mouse input in the editor and the first touch
 * on devices, and animates it down and up. A press raycasts from the camera of the BoxClick found
 * on TopicCubes. The sound and host message in TriggerBuzzer follow only after EnableBuzzer has
 * been called.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Hitbuzzer : MonoBehaviour
{
	private Vector2 firstPressPos;

	public BoxClick boxClick;

	public bool touchInput = true;

	/// <summary>
	/// Layer mask for the raycasts; only colliders on its layers can be hit.
	/// </summary>
	private int layermaskBuzzer = 16384;

	private bool buzzerPressed;

	private bool buzzerEnabled;

	public Animator buzzerAnimator;

	private void Start()
	{
	}

	private void Update()
	{
		if (Application.isEditor)
		{
			SwipeMouse();
		}
		else
		{
			SwipeTouch();
		}
	}

	private void Awake()
	{
		// Needs a GameObject named TopicCubes with a BoxClick when this object awakes, otherwise
		// this line throws.
		boxClick = GameObject.Find("TopicCubes").GetComponent<BoxClick>();
	}

	public void TriggerBuzzer()
	{
		// Without EnableBuzzer the press is still animated, but no sound or message follows.
		if (buzzerEnabled)
		{
			AudioManager.instance.PlayAudio("Room", "SFX_Buzzer");
			if (!Application.isEditor)
			{
				UnityMessageManager.Instance.SendMessageToRN("Buzzer pressed");
			}
			Debug.Log("Buzzer pressed");
		}
	}

	[ContextMenu("EnableBuzzer")]
	public void EnableBuzzer()
	{
		buzzerEnabled = true;
	}

	public void SwipeMouse()
	{
		if (Input.GetMouseButtonDown(0))
		{
			// Clicks over UI are ignored for the buzzer and set touchInput to false.
			if (EventSystem.current.IsPointerOverGameObject())
			{
				touchInput = false;
				return;
			}
			firstPressPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			Ray ray = boxClick.camera.ScreenPointToRay(firstPressPos);
			// Rays reach 1000 units, and the hit collider must also be named Buzzer.
			if (Physics.Raycast(ray, out var hitInfo, 1000f, layermaskBuzzer) && string.Equals(hitInfo.collider.name, "Buzzer"))
			{
				buzzerAnimator.SetTrigger("Buzzerpressed");
				buzzerPressed = true;
				TriggerBuzzer();
				try
				{
					Handheld.Vibrate();
				}
				catch
				{
				}
			}
		}
		// A release is only animated for a press that started on the buzzer.
		if (Input.GetMouseButtonUp(0) && buzzerPressed)
		{
			buzzerAnimator.SetTrigger("Buzzerreleased");
			buzzerPressed = false;
		}
	}

	public void SwipeTouch()
	{
		// Only the first touch is checked, so a second finger cannot press the buzzer.
		if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began)
		{
			firstPressPos = Input.GetTouch(0).position;
			Ray ray = boxClick.camera.ScreenPointToRay(Input.GetTouch(0).position);
			if (Physics.Raycast(ray, out var hitInfo, 1000f, layermaskBuzzer) && string.Equals(hitInfo.collider.name, "Buzzer"))
			{
				buzzerAnimator.SetTrigger("Buzzerpressed");
				buzzerPressed = true;
				TriggerBuzzer();
				GameManager.instance.Vibrate();
			}
		}
		if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended && buzzerPressed)
		{
			buzzerAnimator.SetTrigger("Buzzerreleased");
			buzzerPressed = false;
		}
	}
}
