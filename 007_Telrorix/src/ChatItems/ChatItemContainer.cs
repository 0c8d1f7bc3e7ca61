/*
 * Holds a position and a list of chat items behind get and set method pairs, storing the given
 * list reference itself without checks.
 */
using System.Collections.Generic;
using Telrorix.ChatRendering;

namespace ChatItems
{
    internal class ChatItemContainer
    {
        private int position;
        private List<IChatItem> items;

        public int GetPosition()
        {
            return position;
        }

        public void SetPosition(int value)
        {
            position = value;
        }

        public List<IChatItem> GetItems()
        {
            return items;
        }

        public void SetItems(List<IChatItem> value)
        {
            items = value;
        }
    }
}
