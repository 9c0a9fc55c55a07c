/*
 * Mirrors keyed data into a WPF Selector by wrapping each key and value in a UICollectionItem, and
 * reads the selection back as a key. FullRefreshState replaces all items and selects the first
 * entry whose flag is true; GetSelectedKey returns the wrapped key, or Empty when nothing is
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Windows.Controls.Primitives;

namespace ValsaLix.NewRecordingStudio.View
{
    public static class ListSync
    {
        static IEnumerable<UICollectionItem<TKey, TValue>> CurrentItems<TKey, TValue>(Selector selector)
        {
            return selector.Items.OfType<UICollectionItem<TKey, TValue>>();
        }

        public static void FullRefreshState<TKey, TValue>(Selector selector, IEnumerable<Tuple<TKey, TValue, bool>> newState)
        {
            selector.Items.Clear();

            foreach (var tuple in newState)
            {
                selector.Items.Add(new UICollectionItem<TKey, TValue>(tuple.Item1, tuple.Item2));
            }

            // newState is enumerated up to three times, so it must be a sequence that can be read
            // repeatedly and gives the same items each time.
            if (!newState.Any(x => x.Item3))
            {
                selector.SelectedItem = null;
            }
            else
            {
                TKey selectionKey = newState.First(x => x.Item3).Item1;
                
                selector.SelectedItem = CurrentItems<TKey, TValue>(selector)
                    .First(x => x.Key.Equals(selectionKey));
            }
        }

        public static Maybe<TKey> GetSelectedKey<TKey, TValue>(Selector selector)
        {
            if (selector.SelectedItem == null)
            {
                return Maybe<TKey>.Empty;
            }
            else
            {
                // If the selected item is not a UICollectionItem of these exact types, the cast
                // yields null and reading Key throws.
                return (selector.SelectedItem as UICollectionItem<TKey, TValue>).Key.ToMaybe();
            }
        }
    }

    public class UICollectionItem<TKey, TValue>
    {
        private TKey key;
        private TValue val;

        public TKey Key { get { return key; } }
        public TValue Value { get { return val; } }

        public UICollectionItem(TKey key, TValue value)
        {
            this.key = key;
            this.val = value;
        }

        /// <summary>
        /// Gives the display text when no template is set, falling back to the type name when the
        /// value is null.
        /// </summary>
        public override string ToString()
        {
            if (val == null)
            {
                return base.ToString();
            }
            else
            {
                return val.ToString();
            }
        }
    }
}
