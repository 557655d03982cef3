/*
 * Plain data record for one stored step count: an id, a step total and its date, each held behind
 * a simple get/set property.
 */
using System;

namespace DalveTia
{
	public class DbStepEntry
	{

		private int stepEntryId;
		public int StepEntryId {
			get { return stepEntryId; }
			set { stepEntryId = value; }
		}

		private long steps;
		public long Steps {
			get { return steps; }
			set { steps = value; }
		}

		private DateTime date;
		public DateTime Date {
			get { return date; }
			set { date = value; }
		}
	
	}
}
