/*
 * Keeps a fixed-size history of timestamped samples, newest at index 0, and blends the two samples
 * that bracket a requested time using the subclass's Lerp. Adding a sample shifts the history one
 * slot and drops the oldest once the array is full. Slots that were never written stay unfilled.
 * The first and last fields are overwritten on every call.
 */
using System;
using UnityEngine;

namespace PELDADOR.Networking2
{
    public abstract class Interpolater<T>
    {
        public Action<string> LogAction { get; set; }

        private PastValue<T> first;
        private PastValue<T> last;

        PastValue<T>[] _PastValues;
        public Interpolater(int maxPastValues = 200)
        {
            _PastValues = new PastValue<T>[maxPastValues];
        }

        public void AddValue(T val, float time)
        {
            AddValue(new PastValue<T>() { Value = val, Time = time });
        }

        void AddValue(PastValue<T> pastValue)
        {
            HasValues = true;
            pastValue.Filled = true;
            _PastValues.RightShiftAndPush(pastValue);
        }

        public bool HasValues { get; private set; }

        public T Iterpolate(float time)
        {
            // Before any sample has been added, the result is default(T).
            if(_PastValues.Length == 0) { return default(T); }

            if (!_PastValues[0].Filled)
            {
                return default(T);
            }

            // Scans from the newest sample toward older ones and stops at the first at or before
            // time; if none is, first ends as the oldest filled sample.
            for (int i = 0; i < _PastValues.Length; ++i)
            {
                PastValue<T> p = _PastValues[i];
                if (!p.Filled)
                {
                    break;
                }
                first = p;
                if (p.Time <= time)
                {
                    break;
                }
            }
            // Scans from the oldest slot toward the newest and stops at the first filled sample at
            // or after time; when none qualifies, last ends at index 0.
            for (int i = _PastValues.Length - 1; i >= 0; i--)
            {
                PastValue<T> p = _PastValues[i];
                last = p;
                if (p.Filled && p.Time >= time)
                {
                    break;
                }
            }
            // With times 3, 2, 1 (newest first) and time 2.5, first is 2 and last is 3, giving t =
            // 0.5; with time 4 both are 3 and the newest value is returned.
            return InterpolateHelper(first, last, time);
        }

        T InterpolateHelper(PastValue<T> first, PastValue<T> last, float time)
        {
            if (LogAction != null)
            {
                if (time < first.Time || time > last.Time)
                {
                    LogAction("Missed interpolation timing");
                }
                else
                {
                    LogAction("Made interpolation timing");
                }
            }

            // Equal times, including first and last being the same sample, return last.Value
            // directly.
            if (Mathf.Approximately(last.Time - first.Time, 0.0f))
            {
                return last.Value;
            }
            else
            {
                return Lerp(first.Value, last.Value, (time - first.Time) / (last.Time - first.Time));
            }
        }

        protected abstract T Lerp(T first, T second, float t);
    }

    public class Vector3Interpolater : Interpolater<Vector3>
    {
        protected override Vector3 Lerp(Vector3 first, Vector3 second, float t)
        {
            return Vector3.Lerp(first, second, t);
        }

    }

    public class QuaternionInterpolater : Interpolater<Quaternion>
    {
        protected override Quaternion Lerp(Quaternion first, Quaternion second, float t)
        {
            return Quaternion.LerpUnclamped(first, second, t);
        }
    }

    public class FloatInterpolater : Interpolater<float>
    {
        protected override float Lerp(float first, float second, float t)
        {
            return Mathf.LerpUnclamped(first, second, t);
        }
    }

    public class IntInterpolater : Interpolater<int>
    {
        protected override int Lerp(int first, int second, float t)
        {
            // Ints do not blend: t below 0.5 keeps first, and anything else gives second.
            if (t < 0.5)
            {
                return first;
            }
            return second;
        }
    }
}
