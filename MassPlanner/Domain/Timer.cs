/*
 * A posting slot expressed as a time of day. Only Start's hour and minute matter; Start is stored
 * on a fixed reference date, and AreEqual compares just those two fields, ignoring date and
 * seconds.
 */
using System;
using MassPlanner.Domain.Base;
using ProtoBuf;

namespace MassPlanner.Domain
{
    [Serializable]
    [ProtoContract]
    public class Timer : Base.PropertyNotifier
	{
		private DateTime _start;

        public Timer()
        {
        }

        public Timer(Timer timer)
        {
            Start = timer.Start;
        }

        [ProtoMember(1)]
		public DateTime Start
		{
			get { return _start; }
			set
			{
				_start = value;
                RaisePropertyChanged();
			}
		}
        public string StartFormatted
        {
            get { return Start.ToShortTimeString(); }
        }

        public bool AreEqual(Timer timer)
        {
            return Start.Hour == timer.Start.Hour && Start.Minute == timer.Start.Minute;
        }
    }
}
