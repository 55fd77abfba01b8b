using Selmelix.Variables;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Selmelix.Actors
{
    /// <summary>
    /// Bounded integer need of a visitor, clamped to 0..maxValue. Changes raise onStatChange, and
    /// reaching 0 also raises onStatZero.
    /// </summary>
    [Serializable]
    public class Stat
    {
        //Stat references
        [SerializeField]
        private IntReference _startValue;
        [SerializeField]
        private IntReference _minStartOffset;
        [SerializeField]
        private IntReference _maxStartOffset;
        [SerializeField]
        private IntReference _maxValue;
        [SerializeField]
        private IntReference _tickRate;
        [SerializeField]
        private int _currentValue;
        [SerializeField]
        public UnityEvent onStatZero;
        [SerializeField]
        public UnityEvent onStatChange;

        public int maxValue => _maxValue;
        public int currentValue => _currentValue;

        public void Init()
        {
            // Random.Range with int arguments excludes the maximum. With a start of 100 and
            // offsets -10 and 10, the sum falls in 90..109 and is then clamped to 0..maxValue.
            _currentValue = Mathf.Clamp(_startValue + UnityEngine.Random.Range(_minStartOffset, _maxStartOffset), 0, maxValue);
        }

        public void Tick()
        {
            ApplyChange(_tickRate);
        }

        /// <summary>
        /// Events fire only on a real change. A stat already at 0 that takes more loss fires
        /// nothing, so onStatZero fires once per drop to zero.
        /// </summary>
        public void ApplyChange(int amount)
        {
            int temp = _currentValue;

            _currentValue = Mathf.Clamp(_currentValue + amount, 0, maxValue);

            if (_currentValue != temp)
            {
                onStatChange.Invoke();

                if (_currentValue == 0)
                {
                    onStatZero.Invoke();
                }
            }
        }

        //Debug func so we dont have to restart play mode to see a change
        public void OnValidate()
        {
            if(_startValue != 0)
            _currentValue = _startValue;
        }
    }
}
