/*
 * Holds one record of steps, calories, sleep and battery level for the span from Start to End,
 * with an Identifier and IsStart/IsEnd flags. Every property just reads and writes its own field.
 */
using System;
namespace DalveTia
{
	public class EpochData
	{
		private int steps ;
		private int calories ;
		private int sleep ;
		private int batteryLevel ;
		private DateTime start ;
		private DateTime end ;
        private string identifier ;
		private bool isEnd ;
		private bool isStart ;

		public int Steps 
		{ 
			get { return steps; }
			set { steps = value; }
		}
		public int Calories 
		{ 
			get { return calories; }
			set { calories = value; }
		}
		public int Sleep 
		{ 
			get { return sleep; }
			set { sleep = value; }
		}
		public int Battery 
		{ 
			get { return batteryLevel; }
			set { batteryLevel = value; }
		}
		public DateTime Start 
		{ 
			get { return start; }
			set { start = value; }
		}
		public DateTime End 
		{ 
			get { return end; }
			set { end = value; }
		}
        public string Identifier
        {
            get { return identifier; }
            set { identifier = value; }
        }
		public bool IsEnd 
		{ 
			get { return isEnd; }
			set { isEnd  = value; }
		}
		public bool IsStart 
		{ 
			get { return isStart; }
			set { isStart  = value; }
		}

		/// <summary>
		/// Both flags are already false by default; the constructor also sets them explicitly
		/// through the properties.
		/// </summary>
		public EpochData ()
		{ 
			IsEnd = false;
			IsStart = false;
		}
	}
}
