using System;

#region Packets
namespace Bellanor
{
    /// <summary>
    /// This class encapsulates a LiveOps Bonus
    /// </summary>
    [NetworkObjectMetaData]
    public class LiveOpsBonus : NetworkObject
    {
        /// <summary>
        /// Sentinel returned by value while the bonus is outside its time window or live ops are
        /// hidden; callers compare against it.
        /// </summary>
        public const float DEFAULT_VALUE = -1;
        
        [NetworkObjectAttributeAlias("value")] 
        public Field<float> _value;

        [NetworkObjectAttributeAlias("begin")] 
        public FieldTime localBeginAt;

        [NetworkObjectAttributeAlias("end")] 
        public FieldTime localEndAt;

        /// <summary>
        /// Gets the value of this bonus.
        /// If the bonus isn't within the valid time window, the value will be -1
        /// </summary>
        public double value
        {
            get
            {
                // Both bounds are exclusive and compared in local time, so a bonus is inactive at
                // the exact begin and end instants.
                if (localBeginAt.Get() < DateTime.Now && DateTime.Now < localEndAt.Get() && Game.instance.user.CanSeeLiveOps)
                {
                    // Rounded to three decimals, so a stored 1.23456 reads as 1.235.
                    return Math.Round(_value.value,3);
                }

                return DEFAULT_VALUE;
            }
        }
	}
}
#endregion
