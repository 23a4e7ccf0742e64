/*
 * Collects callback readings as six-value tuples under a lock, because the scale invokes `Add`
 * while a test reads the list. `WaitFor` matches any reading recorded since the last `Clear`, not
 * only the newest one.
 */
using System.Collections.Generic;
using System.Threading;

namespace RennoFen.Retail.EScale.Tests
{
    /// <summary>
    /// 记录称重回调的读数，限时等待某个读数
    /// </summary>
    public class Readings
    {
        private readonly List<(decimal, string, decimal, string, string, string)> _list = new();

        public int Count
        {
            get { lock (_list) return _list.Count; }
        }

        public void Add(decimal weight, string state, decimal tare, string isTare, string isZero, string result)
        {
            lock (_list) _list.Add((weight, state, tare, isTare, isZero, result));
        }

        public void Clear()
        {
            lock (_list) _list.Clear();
        }

        public bool WaitFor(decimal weight, string state, decimal tare, string isTare, string isZero, string result)
        {
            // Tuple equality compares all six fields. The lambda is re-checked until a match
            // appears or 5000 ms pass, and false means timeout.
            return SpinWait.SpinUntil(() => { lock (_list) return _list.Contains((weight, state, tare, isTare, isZero, result)); }, 5000);
        }
    }
}
