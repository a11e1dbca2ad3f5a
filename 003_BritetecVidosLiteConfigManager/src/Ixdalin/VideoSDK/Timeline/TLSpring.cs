/*
 * Moves an unsigned 64-bit value toward a target with a damped spring, one time step per Advance
 * call. Setting TargetValue starts the motion; setting CurrentValue jumps straight to a value and
 * stops it.
 */
using System;

namespace Ixdalin.VideoSDK.Timeline
{
    /// <summary>
    /// Summary description for TLSpring.
    /// </summary>
    internal class TLSpring
    {
        private float ks;
        private float kd;
        private float velocity;
        private ulong target;
        private ulong current;
        private int sign;

        public float SpringConstant
        {
            get
            {
                return ks;
            }
            set
            {
                ks = value;
                // With kd = 2·sqrt(ks) and unit mass the spring is critically damped. The default
                // ks of 0.01 gives kd = 0.2.
                kd = 2.0f * (float)System.Math.Sqrt((double)this.ks);
            }
        }

        public ulong CurrentValue
        {
            get
            {
                return this.current;
            }
            set
            {
                current = target = value;
                sign = 0;
            }
        }

        public ulong AbsoluteDifference
        {
            get
            {
                if (target > current)
                {
                    return target - current;
                }
                return current - target;
            }
        }

        public ulong TargetValue
        {
            get
            {
                return target;
            }
            set
            {
                target = value;
                // sign is chosen so that diff*sign in Advance equals the positive distance to the
                // target. The constructor and CurrentValue leave sign at 0, which makes the next
                // Advance snap.
                sign = (target >= current) ? -1 : 1;
            }
        }

        public TLSpring(ulong start)
        {
            current = target = start;
            SpringConstant = 0.01f;
        }

        public void Advance()
        {
            this.Advance(4.0f);
        }

        public void Advance(float dt)
        {
            // The ulong subtraction wraps, so casting back to long gives a negative diff when
            // current is below target.
            long diff = (long) (current - target);
            // Within one step's distance, the value snaps to the target. Example with ks 0.01 and
            // dt 4, starting at current 0 and target 100: diff is -100, force is 1, velocity
            // becomes 4, and current moves by 16 to 16.
            if (diff * sign <= dt)
            {
                current = target;
                return;
            }
            float force = -ks * diff - kd * velocity;
            velocity = velocity + force * dt;
            long val = (long) (velocity * dt);
            if (val > 0)
            {
                current += (ulong) val;
            }
            else
            {
                current -= (ulong) -val;
            }
        }
    }
}
