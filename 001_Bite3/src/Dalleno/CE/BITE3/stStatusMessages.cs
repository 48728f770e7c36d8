/*
 * Pairs a byte severity with message text for one status entry.
 */
namespace Dalleno.CE.BITE3 
{
	public struct stStatusMessages
	{
		public byte Severity;
		public string Message;
		
		public stStatusMessages(byte pintSeverity, string pstrMessage)
		{
			Severity = pintSeverity;
			Message = pstrMessage;
		}
}
}
