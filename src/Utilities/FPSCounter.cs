using UnityEngine;

namespace _fenneTo.Utilities
{
    /// <summary>
    /// Frames per second, averaged over the last half second of unscaled time.
    /// </summary>
    public class FPSCounter : MonoBehaviour
    {
        private const float MEASURE_PERIOD = 0.5f;

        private int _framesInPeriod;
        private float _periodStart;
        private float _currentFPS;

        // The first period starts when the counter is added, not at the start of the game.
        void Awake()
        {
            _periodStart = Time.unscaledTime;
        }

        void Update()
        {
            _framesInPeriod++;
            float elapsed = Time.unscaledTime - _periodStart;
            if (elapsed >= MEASURE_PERIOD)
            {
                _currentFPS = _framesInPeriod / elapsed;
                _framesInPeriod = 0;
                _periodStart = Time.unscaledTime;
            }
        }

        public float GetCurrentFPS()
        {
            return _currentFPS;
        }
    }
}
