/*
 * Estimates device tilt from the accelerometer: each frame stores Input.acceleration in a ten-slot
 * ring buffer, averages the buffer, and converts the average into pitch and roll in degrees, shown
 * in an optional text field. SetWorldFixedObject and SetDeviceObject apply the most recent angles,
 * inverted or as measured, to two object rotations.
 */
using UnityEngine;
using UnityEngine.UI;

namespace de.garneno.sensor
{
	public class Acc : MonoBehaviour
	{
		public enum DeviceOrientation
		{
			PORTRAIT = 0,
			LANDSCAPE_LEFT = 1,
			PORTRAIT_UPSIDEDOWN = 2,
			LANDSCAPE_RIGHT = 3
		}

		public Text Info;
		public GameObject worldFixedObject;
		public GameObject deviceObject;

		private int accCount = 10;
		private Vector3[] lastAcc;
		/// <summary>
		/// Starts at -1 so the first GetAcc call writes slot 0.
		/// </summary>
		private int curAccIdx = -1;
		private float lastPitch;
		private float lastRoll;

		private void Start()
		{
			lastAcc = new Vector3[accCount];
		}

		private void Update()
		{
			GetAcc();
			lastPitch = GetSmoothedDevicePitch(lastAcc);
			lastRoll = GetSmoothedDeviceRoll(lastAcc);

			if (Info != null)
			{
				Info.text = "Pitch:\t" + lastPitch + "°\n" +
							"Roll:\t" + lastRoll + "°\n" +
							"Magnitude:\t" + GetSmoothedDeviceAcc(lastAcc).magnitude;
			}
		}

		/// <summary>
		/// Every call advances the ring buffer, so calling it or GetAccDir outside Update adds
		/// extra samples within the same frame.
		/// </summary>
		public Vector3 GetAcc()
		{
			curAccIdx++;
			if (curAccIdx >= accCount)
				curAccIdx = 0;
			lastAcc[curAccIdx] = Input.acceleration;

			return lastAcc[curAccIdx];
		}

		public Vector3 GetAccDir()
		{
			return Vector3.Normalize(GetAcc());
		}

		public float GetDevicePitch(Vector3 deviceAcc)
		{
			// Drops x and measures the angle from straight down about the x axis; a reading of (0,
			// -1, 0) gives 0.
			Vector3 yNormedAcc = new Vector3(0, deviceAcc.y, deviceAcc.z);
			return Vector3.SignedAngle(Vector3.down, yNormedAcc, Vector3.right);
		}

		public float GetDeviceRoll(Vector3 deviceAcc)
		{			
			// Drops z and measures the angle from straight down about the back axis; a reading of
			// (0, -1, 0) gives 0.
			Vector3 xyAcc = new Vector3(deviceAcc.x, deviceAcc.y, 0);
			return Vector3.SignedAngle(Vector3.down, xyAcc, Vector3.back);
		}


		/// <summary>
		/// Divides each sample by the buffer length; slots not yet filled are still zero, so after
		/// the first frame the average is one tenth of that sample.
		/// </summary>
		public Vector3 GetSmoothedDeviceAcc(Vector3[] deviceAccs)
		{
			Vector3 avrAcc = Vector3.zero;
			for (int i = 0; i < deviceAccs.Length; i++)
			{
				avrAcc += deviceAccs[i] / deviceAccs.Length;
			}

			return avrAcc;
		}

		public float GetSmoothedDevicePitch(Vector3[] deviceAccs)
		{
			return GetDevicePitch(GetSmoothedDeviceAcc(deviceAccs));
		}

		public float GetSmoothedDeviceRoll(Vector3[] deviceAccs)
		{
			return GetDeviceRoll(GetSmoothedDeviceAcc(deviceAccs));
		}

		public void SetWorldFixedObject()
		{
			if (worldFixedObject != null)
			{
				worldFixedObject.transform.rotation = Quaternion.Euler(-lastPitch, 0, -lastRoll);
			}
		}

		public void SetDeviceObject()
		{
			if (deviceObject != null)
			{
				deviceObject.transform.rotation = Quaternion.Euler(lastPitch, 0, lastRoll);
			}
		}

	}
}
