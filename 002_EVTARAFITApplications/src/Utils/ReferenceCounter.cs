/*
 * Counts live instances per exact runtime type, holding them through weak references so that
 * counting never keeps an object alive. AddReference records each object once under its own type,
 * and GetCount and PrintAllCounts first force a garbage collection and drop dead entries before
 * reporting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications.Utils {
    public static class ReferenceCounter {
        static Dictionary<Type, List<WeakReference>> _references = new Dictionary<Type, List<WeakReference>>();

        public static void AddReference(object o) {
            if (o == null || o.GetType().IsValueType) {
                return;
            }

            var refs = PruneAndGetList(o.GetType());
            // Objects are matched by reference, so adding the same object twice counts it once.
            if (!refs.Select(wr => wr.Target).Any(target => target == o)) {
                refs.Add(new WeakReference(o));
            }
        }

        public static int GetCount<T>() {
            // Objects are filed under their exact type, so subclass instances are not counted
            // here.
            return typeof(T).IsValueType ? 0 : PruneAndGetList(typeof(T)).Count;
        }

        private static List<WeakReference> PruneAndGetList(Type t) {
            // Collecting first makes unreachable objects report IsAlive false.
            GC.Collect();

            List<WeakReference> l = null;
            if (!_references.TryGetValue(t, out l)) {
                l = new List<WeakReference>();
                _references.Add(t, l);
            }

            for (int i = 0; i < l.Count; ++i) {
                var target = l[i];
                if (!target.IsAlive) {
                    l.RemoveAt(i);
                    // Stepping back rechecks the element that shifted into slot i.
                    --i;
                }
            }

            return l;
        }

        public static void PrintAllCounts() {
            foreach (var type in _references.Keys.OrderBy(t => t.Name)) {
                var refs = PruneAndGetList(type);
                Console.WriteLine("{0}: {1}", MiscUtils.GenericFriendlyName(type), refs.Count);
            }
        }
    }
}
