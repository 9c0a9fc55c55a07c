/*
 * Brings a Selector's items in line with a new keyed state without rebuilding the list. Items
 * whose keys have gone are removed and items for new keys are appended, while surviving items keep
 * their position and their old value. Selection is then set by key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Windows.Controls.Primitives;

namespace ValsaLix.NewRecordingStudio.View
{
    public static class ListSync2
    {
        static IEnumerable<UICollectionItem<TKey, TValue>> CurrentItems<TKey, TValue>(Selector selector)
        {
            return selector.Items.OfType<UICollectionItem<TKey, TValue>>();
        }

        public static void SetState<TKey, TValue>(this Selector selector, IEnumerable<Tuple<TKey, TValue>> newState, Maybe<TKey> selectedKey)
        {
            var currentKeys = CurrentItems<TKey, TValue>(selector).Select(item => item.Key).ToList();
            var newKeys = newState.Select(item => item.Item1).ToList();

            var removedKeys = currentKeys.Except(newKeys).ToList();
            // Except works by set, so duplicate keys collapse and only the first matching tuple is
            // used for a new key.
            var addedKeys = newKeys.Except(currentKeys).ToList();

            foreach (var key in removedKeys)
            {
                selector.Items.Remove
                (
                    CurrentItems<TKey, TValue>(selector)
                    .First(x => x.Key.Equals(key))
                );
            }

            foreach (var key in addedKeys)
            {
                var tuple = newState.First(x => x.Item1.Equals(key));
                selector.Items.Add(new UICollectionItem<TKey, TValue>(tuple.Item1, tuple.Item2));
            }

            if (!selectedKey.HasValue)
            {
                selector.SelectedItem = null;
            }
            else
            {
                // A selected key with no matching item clears the selection instead of throwing.
                selector.SelectedItem = CurrentItems<TKey, TValue>(selector).FirstOrDefault(x => x.Key.Equals(selectedKey.Value));
            }
        }
    }
}
