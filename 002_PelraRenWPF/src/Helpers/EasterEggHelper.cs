/*
 * Counts clicks in shared static state and invokes a callback once 16 clicks land within 10
 * seconds of the first click in a run.
 */
namespace PelraRen.WPF.Helpers
{
    public static class EasterEggHelper
    {
        private static int _clickCount = 0;
        private static DateTime _firstClickTime;
        private static readonly TimeSpan _timeWindow = TimeSpan.FromSeconds(10); // 要在10秒內連續點擊16下
        private static readonly int _clickThreshold = 16; // 要在10秒內連續點擊16下

        public static void RegisterClick(Action onTrigger)
        {
            var now = DateTime.Now;

            // The window is measured from the first click, not the latest one, so a slow run
            // starts over at a count of one.
            if (_clickCount == 0 || (now - _firstClickTime > _timeWindow))
            {
                _firstClickTime = now;
                _clickCount = 1;
            }
            else
            {
                _clickCount++;
                if (_clickCount >= _clickThreshold)
                {
                    _clickCount = 0;
                    onTrigger?.Invoke();
                }
            }
        }
    }
}
