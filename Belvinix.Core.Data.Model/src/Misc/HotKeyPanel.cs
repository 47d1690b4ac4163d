/*
 * Groups the hot keys of a panel and keeps their Order values a dense sequence starting at 0. The
 * HotKeys setter stores a copy sorted by Order, while MoveUp, MoveDown and Remove change Order
 * values in place without re-sorting. Normalize re-assigns the list to sort it and then renumbers
 * from 0.
 */
using Belvinix.Common;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Base;
using BLToolkit.Mapping;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Belvinix.Core.Data.Model.Misc
{
    /// <summary>
    /// Класс-контейнер для группировки кнопок по группам
    /// </summary>
    public abstract class HotKeyPanel
    {
        List<HotKey> _hotKeys;
        public HotKeyPanel ( )
        {
            HotKeys = new List<HotKey> ( );
        }

        public List<HotKey> HotKeys
        {
            get { return _hotKeys; }
            set { _hotKeys = Sort ( value ); }
        }

        public int CashDeskId { get; set; }

        public bool IsKeyUnique ( Shortcut key )
        {
            return GetHotKeyBy ( key ) == null;
        }

        public HotKey GetHotKeyBy ( Shortcut key )
        {
            // Compares the Shortcut enum's numeric value with the stored int mask; null means no
            // key uses it, which is what IsKeyUnique tests.
            foreach ( var a in HotKeys )
                if ( a.Shortcut == ( int ) key )
                    return a;
            return null;
        }

        public static HotKeyPanel CreateInstance ( )
        {
            return BLToolkit.Reflection.TypeAccessor<HotKeyPanel>.CreateInstance ( );
        }

        public int GetNextOrder ( )
        {
            return HotKeys.Count;
        }

        public void MoveUp ( HotKey key )
        {
            ChangeOrderKey ( key, -1 );
        }

        public void MoveDown ( HotKey key )
        {
            ChangeOrderKey ( key, 1 );
        }

        public void Normalize ( )
        {
            HotKeys = HotKeys;
            for ( int i = 0; i < HotKeys.Count; i++ )
                HotKeys[ i ].Order = i;
        }

        void ChangeOrderKey ( HotKey key, int p )
        {
            if ( key.Order + p < 0 || key.Order + p > HotKeys.Count - 1 )
                return;
            // Swaps Order with the neighbour at Order + p. With orders 0, 1, 2, MoveUp on the key
            // at 2 gives the key at 1 order 2 and the moved key order 1; moves past either end are
            // ignored.
            HotKeys.Where ( a => a.Order == key.Order + p ).ToList ( ).ForEach ( a => a.Order -= p );
            key.Order += p;
        }

        private static List<HotKey> Sort ( List<HotKey> keys )
        {
            return keys.OrderBy ( a => a.Order ).ToList ( );
        }

        [MapIgnore]
        public bool NeedsNormalize
        {
            get { return HotKeys.Where ( a => a.Order == 0 ).FirstOrDefault ( ) != null; }
        }


        public void Remove ( HotKey key )
        {
            // Closes the gap left by the removed key: with orders 0, 1, 2, 3, removing 1 turns 2
            // and 3 into 1 and 2.
            HotKeys.Where ( a => a.Order > key.Order ).ToList ( ).ForEach ( a => a.Order -= 1 );
            HotKeys.Remove ( key );
        }
    }
}
