/*
 * Builds a delivery item from eight positional parameters and appends it to the shared delivery
 * items list. It then copies the item's fields onto any item with the same ID held by each symbol.
 * This keeps the symbol-level copies in step with the new values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    class HandleNewDeliveryItemRequest : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            DeliveryItem Item = new DeliveryItem();
            Item.ItemID = ProcessParameters[0];
            Item.ItemName = ProcessParameters[1];
            Item.ItemDesc = ProcessParameters[2];
            Item.ItemProvider = ProcessParameters[3];
            Item.ImageLink = ProcessParameters[4];
            Item.Quantity = int.Parse(ProcessParameters[5]);
            Item.Markup = decimal.Parse(ProcessParameters[6]);
            // Only the exact string "1" enables the item, so "0", "true" or an empty field all
            // disable it.
            Item.ItemEnabled = ProcessParameters[7] == "1" ? true : false;

            // No check is made for an existing ID, so a repeated message adds a second entry here
            // while the symbol copies are updated in place.
            VertexAppManager.Instance.DataBuffer.DeliveryItems.Add(Item);

            foreach (MWSymbol Symbol in VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values)
            {
                // The ID match is an exact string comparison, and only the first match in each
                // symbol is updated.
                DeliveryItem _Item = Symbol.DeliveryItems.FirstOrDefault(i => i.ItemID == Item.ItemID);
                if (_Item != null)
                {
                    _Item.ItemName = Item.ItemName;
                    _Item.ItemDesc = Item.ItemDesc;
                    _Item.ItemProvider = Item.ItemProvider;
                    _Item.ImageLink = Item.ImageLink;
                    _Item.Quantity = Item.Quantity;
                    _Item.Markup = Item.Markup;
                    _Item.ItemEnabled = Item.ItemEnabled;
                }
            }
        }
    }
}
