/*
 * Attaches delivery items from server rows to the symbols they belong to. Each "R,@"-separated row
 * names a symbol id and one item. Items whose ItemID the symbol already has are left as they are.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarmeNix.ServerMessages
{
    
    class HandleGetDeliveryItemsResponse : ServerResult
    {
        private string[] itemData;
        public Task DoActionAsync(System.Collections.Generic.List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(System.Collections.Generic.List<string> ProcessParameters)
        {
            foreach (var result in ProcessParameters)
            {
                itemData = result.Split(new string[] { "R,@" }, StringSplitOptions.None); // convert results to array

                Responses.MWSymbol symbol = new Responses.MWSymbol();
                // If the symbol id is not in the buffer, the row is skipped.
                if (!VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(long.Parse(itemData[0]), out symbol) || symbol == null)
                    continue;
                Responses.DeliveryItem deliveryItem = new Responses.DeliveryItem();

                // Fields after the symbol id are item id, image link, name, description, weight
                // and an enabled flag that is true only for "1". The weight is parsed with the
                // device culture.
                deliveryItem.ItemID = itemData[1];
                deliveryItem.ImageLink = itemData[2];
                deliveryItem.ItemName = itemData[3];
                deliveryItem.ItemDesc = itemData[4];
                deliveryItem.ItemWeight = double.Parse(itemData[5]);
                deliveryItem.ItemEnabled = itemData[6] == "1";


                // Duplicates are matched on ItemID only, so a repeated item keeps its first
                // values.
                if (!symbol.DeliveryItems.Exists(x => x.ItemID == deliveryItem.ItemID))
                {
                    symbol.DeliveryItems.Add(deliveryItem);
                }

            }
        }
    }
}
