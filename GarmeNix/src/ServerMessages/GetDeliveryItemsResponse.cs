/*
 * Turns each server row into a DeliveryItem and appends it to the shared DeliveryItems buffer,
 * without clearing items added by earlier replies.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using GarmeNix.Responses;
using System.Threading.Tasks;

namespace GarmeNix.ServerMessages
{
    class GetDeliveryItemsResponse : ServerResult
    {
        /// <summary>
        /// Shared by every row of the loop; it holds only the most recent split.
        /// </summary>
        string[] itemData;
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }
        public void DoAction(List<string> ProcessParameters)
        {
            foreach (string item in ProcessParameters)
            {

                // Fields are separated by "R,@". Index 0 is skipped and indexes 1 to 8 are read,
                // so a row with fewer than nine parts throws, as do the Parse calls on non-numeric
                // text.
                itemData = item.Split(new string[] { "R,@" }, StringSplitOptions.None);
                DeliveryItem i = new DeliveryItem();
                i.ItemID = itemData[1];
                i.ItemName = itemData[2];
                i.ItemDesc = itemData[3];
                i.ItemProvider = itemData[4];
                i.ImageLink = itemData[5];
                i.NOP = long.Parse(itemData[6]);
                i.IsEnabled = itemData[7] == "1";
                i.Markup = decimal.Parse(itemData[8]);

                VertexAppManager.Instance.DataBuffer.DeliveryItems.Add(i);


            }
        }
    }
}
