/*
 * Base for ad managers that hold a provider list, which subclasses fill through Collect. Collect
 * runs from this constructor, before any subclass constructor body runs.
 */
using System.Collections.Generic;

namespace LanvoRix.Ads {
    public abstract class AbstractAdManager<T, V> : StatefulAdSingleton<V>
        where V : AbstractAdManager<T, V>, new() {

        protected List<T> _providers = new List<T> ();

        public AbstractAdManager () {
            Collect ();
        }

        protected abstract void Collect ();
    }
}
