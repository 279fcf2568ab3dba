using UnityEngine;
using System.Collections;

/// <summary>
/// One row of the event list, the twin of MissionItem for an event stage: shows its name, slides in and out, and
/// tells whether the event has ended.
/// </summary>
public class EventItem : MonoBehaviour
{
		public UILabel nameLabel;
		public GameObject highlightSprite;

		private Stage stage;
		private int id;
		private GameObject initParent;

		/// <summary>
		/// Rows stack downward 110 units apart by id and start 800 units off to the right.
		/// </summary>
		public void Init (Stage stage, int id, bool enterFromRight, bool isHighlight)
		{
				initParent = transform.parent.gameObject;
				this.stage = stage;
				this.id = id;
				nameLabel.text = stage.name;
				transform.localPosition = new Vector3 (800, -110.0f * id, 0);
				highlightSprite.SetActive (isHighlight);
		}

		public Stage GetStage ()
		{
				return stage;
		}

		/// <summary>
		/// Ended once end_time has passed, the same moment Stage.IsEventOpen stops counting it as open.
		/// </summary>
		public bool IsEventEnd ()
		{
				return DateTimeUtil.GetNowTimestamp () >= stage.end_time;
		}

		public void Enter ()
		{
				transform.parent = initParent.transform;
				transform.localPosition = new Vector3 (800, -110.0f * id, 0);
				StartCoroutine (AnimationControl.Move (transform.localPosition, transform.localPosition - new Vector3 (800, 0, 0), this.gameObject, 0.3f));
		}

		public void Enter2 ()
		{
				transform.parent = initParent.transform;
				transform.localPosition = new Vector3 (-800, -110.0f * id, 0);
				StartCoroutine (AnimationControl.Move (transform.localPosition, transform.localPosition + new Vector3 (800, 0, 0), this.gameObject, 0.3f));
		}

		public void Leave ()
		{
				StartCoroutine (AnimationControl.Move (transform.localPosition, transform.localPosition + new Vector3 (-800, 0, 0), this.gameObject, 0.3f));
		}

		public void Leave2 ()
		{
				StartCoroutine (Leave2Animation ());
		}

		private IEnumerator Leave2Animation ()
		{
				yield return StartCoroutine (AnimationControl.Move (transform.localPosition, transform.localPosition + new Vector3 (800, 0, 0), this.gameObject, 0.3f));
				GameObject.Destroy (this.gameObject);
		}
}
