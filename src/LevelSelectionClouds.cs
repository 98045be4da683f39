/*
 * Spawns cloud prefabs at the left edge and drifts them right until they pass RightLimit, where
 * they are destroyed. Each creation schedules another attempt after a random delay with LeanTween,
 * and a full board retries every 2 seconds. Lower clouds move faster, and sibling order is rebuilt
 * on each spawn so that lower clouds draw on top. _clouds and _cloudsTypes are parallel lists and
 * have to stay index-aligned.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class LevelSelectionClouds : MonoBehaviour {

    public int TopLimit;
    public int LeftLimit;
    public int RightLimit;

    public float MinSpeed = 20f;
    public float MaxSpeed = 100f;

    public int CloudsAtStart = 3;
    public int MaxCloudsAtBoard = 5;

    private float MinTimeToAppearNewCloud = 2f;
    private float MaxTimeToAppearNewCloud = 7f;

    public List<GameObject> CloudsPrefabs;

    private List<Transform> _clouds;
    private List<int> _cloudsTypes;

	private void Awake () {
        _clouds = new List<Transform>();
        _cloudsTypes = new List<int>();

	    // Each pass re-randomizes x for every cloud created so far, so the starting clouds spread
	    // across the board instead of sitting at LeftLimit.
	    for (int i = 0; i < CloudsAtStart; i++) {
	        CreateRandomCloud();
            foreach (Transform cloud in _clouds) {
                SetRandomX(cloud);
            }
	    }

	    LeanTween.delayedCall(gameObject, GenerateTimeToNextCloud(), delegate () {
	        TryCreateRandomCloud();
	    });
	}
	
	private void Update () {

        // Walks backwards so removing an entry skips none. After one off-screen cloud is removed
        // the loop stops, and clouds at lower indexes do not move that frame.
        for (int i = _clouds.Count - 1; i >= 0; --i) {
            Transform cloudTransform = _clouds[i];
            if (cloudTransform.localPosition.x > RightLimit) {
                _clouds.RemoveAt(i);
                _cloudsTypes.RemoveAt(i);
                Destroy(cloudTransform.gameObject);
                break;
            }

            // Height sets speed linearly: with TopLimit 400 and y 100, percent is 75 and speed is
            // 20 + 75*80/100 = 80.
            float percent = (TopLimit - cloudTransform.localPosition.y) / TopLimit * 100f;
            float speed = MinSpeed + percent * (MaxSpeed - MinSpeed) / 100f;

            Vector3 localPos = cloudTransform.localPosition;
            localPos.x += Time.deltaTime * speed;

            cloudTransform.localPosition = localPos;
        }
	}

    private void SetRandomX(Transform cloud) {
        Vector3 localPos = cloud.localPosition;
        // The int overload of Random.Range gives LeftLimit up to RightLimit - 1.
        localPos.x = Random.Range(LeftLimit, RightLimit);
        cloud.localPosition = localPos;
    }

    private void TryCreateRandomCloud() {
        // A full board does not spawn and polls again after 2 seconds.
        if (_clouds.Count >= MaxCloudsAtBoard) {
            LeanTween.delayedCall(gameObject, 2f, delegate () {
                TryCreateRandomCloud();
            });
        }
        else {
            CreateRandomCloud();
        }
    }

    private void CreateRandomCloud() {
        List<int> indexes = new List<int>();
        for (int i = 0; i < CloudsPrefabs.Count; i++) {
            indexes.Add(i);
        }

        // Drops prefab indexes already on the board so the new cloud differs from the visible
        // ones. The backward loop keeps RemoveAt from skipping entries.
        for (int i = indexes.Count - 1; i >= 0; --i) {
            for (int j = 0; j < _cloudsTypes.Count; j++) {
                if (_cloudsTypes[j] == indexes[i]) {
                    indexes.RemoveAt(i);
                    break;
                }
            }
        }

        int index = 0;
        if (indexes.Count == 0) {
            // Once every prefab type is visible, any type may repeat.
            index = Random.Range(0, CloudsPrefabs.Count);
        }
        else {
            index = indexes[Random.Range(0, indexes.Count)];
        }

        var cloudGO = (GameObject)Instantiate(CloudsPrefabs[index], Vector3.zero, Quaternion.identity);
        Transform cloud = cloudGO.transform;
        cloud.SetParent(transform, false);

        // Enters at LeftLimit at an integer height from 0 to TopLimit - 1.
        cloud.localPosition = new Vector3(LeftLimit, Random.Range(0, TopLimit), 0);

        _clouds.Add(cloud);
        _cloudsTypes.Add(index);
        UpdateLayers();

        LeanTween.delayedCall(gameObject, GenerateTimeToNextCloud(), delegate () {
            TryCreateRandomCloud();
        });
    }

    private void UpdateLayers() {
        List<Vector2> cloudsToSides = new List<Vector2>();

        for (int i = 0; i < _clouds.Count; i++) {
            // x keeps the original index and y the height, so after sorting each entry still maps
            // back to _clouds.
            Vector2 cloudToSide = new Vector2(i, _clouds[i].localPosition.y);
            cloudsToSides.Add(cloudToSide);
        }

        // Swap sort that puts the highest y first.
        for (int i = 0; i < cloudsToSides.Count - 1; i++) {
            for (int j = i + 1; j < cloudsToSides.Count; j++) {
                float leftValue = cloudsToSides[i].y;
                float rightValue = cloudsToSides[j].y;
                if (leftValue < rightValue) {
                    Vector2 tmp = cloudsToSides[i];
                    cloudsToSides[i] = cloudsToSides[j];
                    cloudsToSides[j] = tmp;
                }
            }
        }

        for (int i = 0; i < cloudsToSides.Count; i++) {
            // Re-appending in that order leaves the lowest cloud last, drawn on top.
            _clouds[(int)(cloudsToSides[i].x)].SetAsLastSibling();
        }
    }

    private float GenerateTimeToNextCloud() {
        // Float overload: any delay from 2 to 7 seconds.
        return Random.Range(MinTimeToAppearNewCloud, MaxTimeToAppearNewCloud);
    }
}
