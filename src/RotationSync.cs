using UnityEngine;
using System.Linq;
using PELDADOR;
using PELDADOR.Networking2;

/// <summary>
/// Syncs rotation on the Y axis only!
/// 
/// </summary>
public class RotationSync : NetworkBehaviour
{
    public NFByte Rotation;
    FloatInterpolater Interpolater = new FloatInterpolater();

    //translates from 360 to 255
    public float FloatRotation
    {
        get
        {
            return ByteToDegrees(Rotation.Value);
        }
        set
        {
            Rotation.Value = DegreesToByte(value);
        }
    }

    //storing rotation as byte (maxvalue 255) costs less
    public static byte DegreesToByte(float degrees)
    {
        return (byte)Mathf.RoundToInt(degrees / 360f * 255f);
    }
    public static float ByteToDegrees(byte rotation)
    {
        return rotation * 1f / 255f * 360f;
    }

    public void Start()
    {
        //handling of network client
        Rotation.OnChange += Rotation_OnChange;

        //only called on client
        Rotation.OnOriginatorChange += Rotation_OnOriginatorChange;
    }

    void Rotation_OnOriginatorChange(byte oldValue, byte newValue)
    {
        //send actual time as it is important for interpolation
        Context.SendTime();
    }
    void Rotation_OnChange(byte oldValue, byte newValue)
    {
        if (this.Owned() == false)
        {
            if (Context.ServerTimeCalculators.ContainsKey(this.Owner()))
                //the server stores local entered values associated with the actual server time
                Interpolater.AddValue(ByteToDegrees(newValue), Context.ServerTimeCalculators[this.Owner()].LastServerTime);
        }
    }

    public void LateUpdate()
    {
        UpdateRotation();
    }

    private void UpdateRotation()
    {
        if (this.Owned() || !Interpolater.HasValues)
        {
            transform.rotation = Quaternion.Euler(new Vector3(0, ByteToDegrees(Rotation.Value), 0));
        }
        else
        {
            //update rotation with interpolated value
            transform.rotation = Quaternion.Euler(new Vector3(0, Interpolater.Iterpolate(Context.ServerTimeCalculators[this.Owner()].DelayedSmoothedServerTime), 0));
        }
    }
}
