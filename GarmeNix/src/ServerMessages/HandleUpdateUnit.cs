/*
 * A message handler that accepts its parameters and changes nothing; DoActionAsync returns null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarmeNix.ServerMessages
{
	internal class HandleUpdateUnit : ServerResult
	{
		public Task DoActionAsync(List<string> ProcessParameters)
		{
			return null;
		}
		public void DoAction(List<string> ProcessParameters)
		{
		}
	}
}
