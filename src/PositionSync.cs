/*
 * Synchronizes an object's horizontal position as two shorts, x and z scaled by 200 and rounded,
 * while y stays local. Start subscribes to the networked field's events. For objects not owned
 * here, each received value is queued in the interpolater, stamped with the owner's last server
 * time. LateUpdate then places the transform. Owned objects, or objects with nothing queued, snap
 * to the stored value; others follow the interpolated position at the owner's delayed smoothed
 * server time.
 */
using UnityEngine;
using PELDADOR.Networking2;

public class PositionSync : NetworkBehaviour
{
    public NFVector2Short Position;
    /// <summary>
    /// Gives a resolution of 0.005 units and a range of about ±163.8 units per axis; for example, x
    /// = 1.237 becomes 247.4, rounds to 247 and decodes back as 1.235.
    /// </summary>
    private const float PositionPrecision = 200;

    public Vector3 Vector3Position
    {
        get
        {
            return Vector2ShortToPosition(Position.Value, transform.position.y);
        }
        set
        {
            Position.Value = PositionToVector2Short(value);
        }
    }

    public static Vector2Short PositionToVector2Short(Vector3 position)
    {
        return new Vector2Short((short)Mathf.RoundToInt(position.x * PositionPrecision), (short)Mathf.RoundToInt(position.z * PositionPrecision));
    }
    public static Vector3 Vector2ShortToPosition(Vector2Short position, float y = 0)
    {
        return new Vector3(position.x / PositionPrecision, y, position.y / PositionPrecision);
    }

    public void Start()
    {
        Position.OnChange += Position_OnChange;
        Position.OnOriginatorChange += Position_OnOriginatorChange;
    }

    public void InterpolateLog(string log)
    {
        var actor = GetComponent<Actor>();
        if (actor != null && actor.AI.Value && Context.ConnectionType == ConnectionType.Client)
        {
            Debug.Log(log);
        }
    }

    private void Position_OnOriginatorChange(Vector2Short oldValue, Vector2Short newValue)
    {
        Context.SendTime();
    }

    float lastTime = -0.1f;
    Vector3Interpolater Interpolater = new Vector3Interpolater();

    private void Position_OnChange(Vector2Short oldValue, Vector2Short newValue)
    {
        // Only objects not owned here whose owner has a time calculator feed the interpolater; any
        // other update is skipped, so UpdatePosition snaps to the stored value instead.
        if (!this.Owned() && Context.ServerTimeCalculators.ContainsKey(this.Owner()))
        { 
            var vector3Position = Vector2ShortToPosition(newValue, transform.position.y);
            Interpolater.AddValue(vector3Position, Context.ServerTimeCalculators[this.Owner()].LastServerTime);
        }
    }

    public void LateUpdate()
    {
        UpdatePosition();
    }

    Vector3 lastInterpolatePosition;
    float lastInterpolateTime = 0.1f;

    void UpdatePosition()
    {
        if (this.Owned() || !Interpolater.HasValues)
        {
            transform.position = Vector2ShortToPosition(Position.Value, transform.position.y);
        }
        else
        {
            // HasValues is only true after Position_OnChange added a value, which required the
            // owner's key, so this lookup relies on that key still being present.
            transform.position = Interpolater.Iterpolate(Context.ServerTimeCalculators[this.Owner()].DelayedSmoothedServerTime);
        }
    }

    public class ShakinessRecorder
    {
        string identifier;
        float lastTime;
        Vector3 lastPosition;
        public ShakinessRecorder(string identifier)
        {
            this.identifier = identifier;
        }

        /// <summary>
        /// Speed is the distance over the time since the previous call; on the first call both
        /// previous values are zero, and equal times divide by zero.
        /// </summary>
        public void Record(uint id, ConnectionType connectionType, Vector3 position, float time)
        {
            Debug.Log(id + ": " + connectionType + " " + identifier + " Speed: " + (position - lastPosition).magnitude / (time - lastTime) + " Positions: " + lastPosition + " to " + position + " Times: " + lastTime + " " + time);
            lastTime = time;
            lastPosition = position;
        }
    }
}
