/*
 * Overwrites the provider looked up by the raw id string at index 0 with positional values: 1
 * name, 2 email, 3 description, 4 address and 5 mobile, while 6 enables it only when exactly "1".
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Models.Responses;
using Xamarin.Forms;

namespace GarmeNix.ServerMessages
{
	internal class HandleUpdateProviderRequest : ServerResult
	{
		public Task DoActionAsync(List<string> ProcessParameters)
		{
			return null;
		}
		public void DoAction(List<string> ProcessParameters)
		{

            Provider modelItem = VertexAppManager.Instance.DataBuffer.GetProvider(ProcessParameters[0]);
			modelItem.ProvidertId = long.Parse(ProcessParameters[0]);
			modelItem.ProvidertName = ProcessParameters[1];
			modelItem.ProviderDescription = ProcessParameters[3];
			modelItem.ProviderEmail = ProcessParameters[2];
			modelItem.ProviderMobile = ProcessParameters[5];
			modelItem.ProviderAddress = ProcessParameters[4];
			modelItem.isEnabled = ProcessParameters[6] == "1";
        }
	}
}
