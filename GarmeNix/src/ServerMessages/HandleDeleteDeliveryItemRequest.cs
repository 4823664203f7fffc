/*
 * Removes the first delivery item whose ItemID equals field 0. No account check is made.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    class HandleDeleteDeliveryItemRequest : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
              return null;
        }

        public void DoAction(List<string> ProcessParameters)
        { 
            DeliveryItem item = VertexAppManager.Instance.DataBuffer.DeliveryItems.Where(a => a.ItemID == ProcessParameters[0]).FirstOrDefault();
            VertexAppManager.Instance.DataBuffer.DeliveryItems.Remove(item);
        }
    }
}
