/*
 * Moves decorative clouds from left to right across a menu background. Each cloud starts at
 * LeftLimit on one of the YPositions rows and moves at a speed set by its height. It is destroyed
 * once it passes RightLimit. New clouds are spawned after random 2 to 7 second delays, and
 * attempts retry every 2 seconds while MaxCloudsAtBoard clouds are present. _clouds and
 * _cloudsTypes are parallel lists that hold each cloud's transform and prefab index at the same
 * position.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainMenuClouds : MonoBehaviour
{
	public float MaxYDisplace = 0.25f;

	public float LeftLimit = -8.5f;

	public float RightLimit = 8.5f;

	public float MinSpeed = 0.2f;

	public float MaxSpeed = 1f;

	public int CloudsAtStart = 3;

	public int MaxCloudsAtBoard = 5;

	private float MinTimeToAppearNewCloud = 2f;

	private float MaxTimeToAppearNewCloud = 7f;

	public List<float> YPositions;

	public List<GameObject> CloudsPrefabs;

	private List<Transform> _clouds;

	private List<int> _cloudsTypes;

	/// <summary>
	/// Row index of the newest cloud; it starts at -1 so the first pick is unrestricted.
	/// </summary>
	private int _lastYplace = -1;

	public void Awake()
	{
		_clouds = new List<Transform>();
		_cloudsTypes = new List<int>();
		for(int i = 0; i < CloudsAtStart; i++) {
			CreateRandomCloud();

			foreach (Transform item in _clouds) {
				// Starting clouds are scattered across the full width instead of all sitting at
				// LeftLimit.
				SetRandomX(item);
			}
		}
		// Each CreateRandomCloud call also schedules its own next attempt, so every cloud made
		// above starts a spawn chain alongside this one.
		LeanTween.delayedCall(gameObject, GenerateTimeToNextCloud(), (System.Action)delegate
		{
			TryCreateRandomCloud();
		});
	}

	private void Update()
	{
		// The loop walks backwards so RemoveAt does not shift entries not yet visited. At most one
		// cloud is removed per frame.
		for (int num = _clouds.Count - 1; num >= 0; num--)
		{
			Transform transform = _clouds[num];
			if (transform.localPosition.x > RightLimit)
			{
				_clouds.RemoveAt(num);
				_cloudsTypes.RemoveAt(num);
				Object.Destroy(transform.gameObject);
				break;
			}
			// Height is turned into a percentage below the last row, so clouds on that row move at
			// MinSpeed. With the last row at 4 and a cloud at y 2 this gives 50, and the speed is
			// 0.2 + 50 × 0.8 / 100 = 0.6 with the default speeds.
			float num2 = (YPositions[YPositions.Count - 1] - transform.localPosition.y) / YPositions[YPositions.Count - 1] * 100f;
			float num3 = MinSpeed + num2 * (MaxSpeed - MinSpeed) / 100f;
			Vector3 vector = transform.localPosition;
			vector.x += Time.deltaTime * num3;
			transform.localPosition = vector;
		}
	}

	private void SetRandomX(Transform cloud)
    {
		Vector3 v = cloud.localPosition;
		v.x = Random.Range(LeftLimit, RightLimit);
		cloud.localPosition = v;
	}

	private void TryCreateRandomCloud()
	{
		if (_clouds.Count >= MaxCloudsAtBoard)
		{
			LeanTween.delayedCall(gameObject, 2f, (System.Action)delegate
			{
				TryCreateRandomCloud();
			});
		}
		else
		{
			CreateRandomCloud();
		}
	}

	private void CreateRandomCloud()
	{
		List<int> list = new List<int>();
		for (int i = 0; i < CloudsPrefabs.Count; i++)
		{
			list.Add(i);
		}
		// Prefab indexes already on screen are removed, so new clouds use unused prefabs while any
		// remain. When all are in use, any prefab may be picked.
		for (int num = list.Count - 1; num >= 0; num--)
		{
			for (int j = 0; j < _cloudsTypes.Count; j++)
			{
				if (_cloudsTypes[j] == list[num])
				{
					list.RemoveAt(num);
					break;
				}
			}
		}
		int index = 0;
		if (list.Count == 0)
		{
			index = Random.Range(0, CloudsPrefabs.Count);
		}
		else
		{
			index = list[Random.Range(0, list.Count)];
		}
		GameObject obj = Object.Instantiate(CloudsPrefabs[index], Vector3.zero, Quaternion.identity);
		Transform component = obj.GetComponent<Transform>();
		component.SetParent(base.transform, worldPositionStays: false);
		int num2 = 0;
		// A new cloud never lands in the same row as the previous one, unless there is one row.
		do
		{
			num2 = Random.Range(0, YPositions.Count);
		}
		while (num2 == _lastYplace && YPositions.Count > 1);
		_lastYplace = num2;
		float num3 = YPositions[num2];
		// A random lift of up to MaxYDisplace is added above the row's base height.
		num3 += Random.Range(0f, MaxYDisplace);
		// Each row gets its own depth; a cloud on row 2 sits at z -0.02.
		Vector3 localPosition = new Vector3(LeftLimit, num3, (float)num2 * -0.01f);
		component.localPosition = localPosition;
		_clouds.Add(component);
		_cloudsTypes.Add(index);
		LeanTween.delayedCall(gameObject, GenerateTimeToNextCloud(), (System.Action)delegate
		{
			TryCreateRandomCloud();
		});
	}

	private float GenerateTimeToNextCloud()
	{
		return Random.Range(MinTimeToAppearNewCloud, MaxTimeToAppearNewCloud);
	}
}
