/*
 * Updates a delivery item already held in DeliveryItems, then copies the new values onto every
 * symbol's matching item. Fields are positional: 0 id, 1 name, 2 description, 3 provider, 4 image
 * link, 5 quantity, 6 markup, 7 enabled flag, where only "1" counts as enabled.
 */
using System.Collections.Generic;
using System.Linq;
using GarmeNix.Responses;


namespace GarmeNix.ServerMessages
{
    class HandleUpdateDeliveryItemRequest : ServerResult
    {
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;

        }
        public void DoAction(List<string> ProcessParameters)
        {
            // The item must already exist in the buffer. An unknown id leaves this null, and the
            // update is ignored.
            DeliveryItem deliveryItem = VertexAppManager.Instance.DataBuffer.DeliveryItems.Where(a => a.ItemID == ProcessParameters[0]).FirstOrDefault();
            if (deliveryItem == null)
                return;
            deliveryItem.ItemID = ProcessParameters[0];
            deliveryItem.ItemName = ProcessParameters[1];
            deliveryItem.ItemDesc = ProcessParameters[2];
            deliveryItem.ItemProvider = ProcessParameters[3];
            deliveryItem.ImageLink = ProcessParameters[4];
            // These parses use the current culture and throw on bad text after fields 1–4 have
            // already been written, leaving the item partly updated.
            deliveryItem.Quantity = int.Parse(ProcessParameters[5]);
            deliveryItem.Markup = decimal.Parse(ProcessParameters[6]);
            deliveryItem.IsEnabled = ProcessParameters[7] == "1";



            // Only the first item with a matching ItemID in each symbol's list is updated.
            foreach (var symbol in VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values)
            {
                var symbotemDeliveryItem = symbol.DeliveryItems.FirstOrDefault(a => a.ItemID == deliveryItem.ItemID);
                if (symbotemDeliveryItem != null)
                {
                    symbotemDeliveryItem.ItemName = deliveryItem.ItemName;
                    symbotemDeliveryItem.ItemDesc = deliveryItem.ItemDesc;
                    symbotemDeliveryItem.ItemProvider = deliveryItem.ItemProvider;
                    symbotemDeliveryItem.ImageLink = deliveryItem.ImageLink;
                    symbotemDeliveryItem.Quantity = deliveryItem.Quantity;
                    symbotemDeliveryItem.Markup = deliveryItem.Markup;
                    // Both branches leave the symbol copy's ItemEnabled equal to the buffer item's
                    // ItemEnabled.
                    if (deliveryItem.ItemEnabled)
                        symbotemDeliveryItem.ItemEnabled = deliveryItem.ItemEnabled;
                    else
                        symbotemDeliveryItem.ItemEnabled = false;
                }

            }



        }
    }

}
