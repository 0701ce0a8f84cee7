/*
 * Result object for data-layer calls, starting at ReturnCode 0 with an empty message.
 */
using Agent.Models;

namespace Agent.DL
{
	public class DLResponse
	{
		public int ReturnCode { get; set; }
		public string Message { get; set; }

		public DLResponse()
		{
			this.ReturnCode = 0;
			this.Message = "";
		}
	}
}
