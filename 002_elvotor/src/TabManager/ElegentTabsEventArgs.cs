/*
 * Event data carrying the index of the selected tab.
 */
using System;
namespace elvotor.TabManager
{
    public class ElegentTabsEventArgs : EventArgs
    {
        public int selectedIndex { get; set; }
        public ElegentTabsEventArgs()
        {
        }
    }
}
