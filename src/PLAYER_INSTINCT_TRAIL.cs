/// <summary>
/// Moves its object along a Catmull-Rom spline built from the points given to Activate, at Speed
/// units per second, while the game is not paused. Activate turns the points into a control array,
/// with random offsets within SplineDistortion and a lift of 1 + SplineDistortion / 2 above them.
/// Each Update then advances a curve parameter from 0 to 1 and walks the object toward each sampled
/// point until the frame's distance is spent. Activate has to run before any Update that moves,
/// because ControlPointArray stays null until then.
/// </summary>
public class PLAYER_INSTINCT_TRAIL : UnityEngine.MonoBehaviour {
    public float Speed = 5f;
    public float SplineDistortion = 1.5f;
    public float TimeToWait = 2f;
    System.Collections.Generic.List<UnityEngine.Vector3> ControlPointArray;
    int CurrentControlPoint;
    float CurrentLookAhead;
    /// <summary>
    /// The curve parameter grows by this step for each sample, so a whole trail is sampled 100
    /// times, however many segments it has.
    /// </summary>
    private float LookAheadDelta = 0.01f;
    float TravelTimer;
    public void Activate(System.Collections.Generic.List<UnityEngine.Vector3> control_points) {
        // With fewer than five points, only the first and last count. The array gets five entries:
        // [1] is the first point and [3] the last, while [0], [2] and [4] are jittered and lifted
        // by 1.75 with the defaults. At least one point is needed, and with a single point the
        // first and last coincide.
        if (control_points.Count < 5) {
            UnityEngine.Vector3 last_point = control_points[control_points.Count - 1];
            UnityEngine.Vector3 first_point = control_points[0];
            UnityEngine.Vector3 travel_vector = last_point - first_point;
            ControlPointArray = new System.Collections.Generic.List<UnityEngine.Vector3>(5);
            ControlPointArray.Add(first_point + UnityEngine.Random.insideUnitSphere * SplineDistortion + new UnityEngine.Vector3(0f, 1f + SplineDistortion / 2f, 0f));
            ControlPointArray.Add(first_point);
            ControlPointArray.Add(first_point + travel_vector + UnityEngine.Random.insideUnitSphere * SplineDistortion + new UnityEngine.Vector3(0f, 1f + SplineDistortion / 2f, 0f));
            ControlPointArray.Add(last_point);
            ControlPointArray.Add(last_point + UnityEngine.Random.insideUnitSphere * SplineDistortion + new UnityEngine.Vector3(0f, 1f + SplineDistortion / 2f, 0f));
        } else {
            // N points give N + 2 entries: each point jittered and lifted, then the exact last
            // point and a jittered, lifted copy of it.
            ControlPointArray = new System.Collections.Generic.List<UnityEngine.Vector3>(control_points.Count);
            for (int j = 0; j < control_points.Count; j++) {
                ControlPointArray.Add(control_points[j] + UnityEngine.Random.insideUnitSphere * SplineDistortion + new UnityEngine.Vector3(0f, 1f + SplineDistortion / 2f, 0f));
            }
            ControlPointArray.Add(control_points[control_points.Count - 1]);
            ControlPointArray.Add(control_points[control_points.Count - 1] + UnityEngine.Random.insideUnitSphere * SplineDistortion + new UnityEngine.Vector3(0f, 1f + SplineDistortion / 2f, 0f));
        }
    }
    /// <summary>
    /// Uniform Catmull-Rom between point1 (percentage 0) and point2 (percentage 1); point0 and
    /// point3 only shape the tangents at both ends.
    /// </summary>
    UnityEngine.Vector3 CatmulRomInterpolation(UnityEngine.Vector3 point0, UnityEngine.Vector3 point1, UnityEngine.Vector3 point2, UnityEngine.Vector3 point3, float percentage) {
        UnityEngine.Vector3 partial_result0 = 0.5f * (2f * point1);
        UnityEngine.Vector3 partial_result1 = 0.5f * (point2 - point0);
        UnityEngine.Vector3 partial_result2 = 0.5f * (2f * point0 - 5f * point1 + 4f * point2 - point3);
        UnityEngine.Vector3 partial_result3 = 0.5f * (-point0 + 3f * point1 - 3f * point2 + point3);
        UnityEngine.Vector3 interpolation_result = partial_result0 + partial_result1 * percentage + partial_result2 * percentage * percentage + partial_result3 * percentage * percentage * percentage;
        return interpolation_result;
    }
    void Update() {
        // While paused, neither the curve parameter nor the position changes, so the trail resumes
        // where it stopped.
        if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsPaused) {
            return;
        }
        if (CurrentLookAhead < 1f) {
            UpdateCurrentPosition();
        } else if (TravelTimer >= TimeToWait) {
            TravelTimer += UnityEngine.Time.deltaTime;
        }
    }
    void UpdateCurrentPosition() {
        float segment;
        float total_distance = UnityEngine.Time.deltaTime * Speed;
        while (total_distance > 0f) {
            // The parameter advances before each move, so a frame whose distance runs out short of
            // the target still adds 0.01. The trail therefore reaches its end within 100 frames
            // that have a positive distance.
            CurrentLookAhead += LookAheadDelta;
            CurrentLookAhead = UnityEngine.Mathf.Min(CurrentLookAhead, 1f);
            // The walk runs from index 1 to Count - 3. With five entries, Count - 4 is 1, so a
            // look-ahead of 0.5 gives segment 0.5, CurrentControlPoint 1 and the curve between [1]
            // and [2] at 0.5. A look-ahead of 1 gives CurrentControlPoint 2 and percentage 0,
            // which is exactly [2].
            segment = CurrentLookAhead * (ControlPointArray.Count - 4);
            CurrentControlPoint = 1 + UnityEngine.Mathf.FloorToInt(segment);
            UnityEngine.Vector3 target_position = CatmulRomInterpolation(ControlPointArray[CurrentControlPoint - 1], ControlPointArray[CurrentControlPoint], ControlPointArray[CurrentControlPoint + 1], ControlPointArray[CurrentControlPoint + 2], segment - (CurrentControlPoint - 1));
            float distance_to_target = UnityEngine.Vector3.Distance(target_position, transform.position);
            float partial_distance = UnityEngine.Mathf.Min(distance_to_target, total_distance);
            // A positive partial_distance implies a positive distance_to_target, so the division
            // below never divides by zero.
            if (partial_distance > 0f) {
                UnityEngine.Vector3 direction = (target_position - transform.position) / distance_to_target;
                transform.position += direction * partial_distance;
                total_distance -= partial_distance;
            }
            if (CurrentLookAhead >= 1f) {
                break;
            }
        }
    }
}
