/*
 * An exception type the schedulers throw, for example when a routine is started twice.
 */
using System;
namespace IXBERO.Scheduling
{
	public class SchedulerException : Exception
	{
		public SchedulerException ()
		{
		}
		
		public SchedulerException(string message)
			: base(message)
		{
		}
 
		public SchedulerException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
 

	}


}
