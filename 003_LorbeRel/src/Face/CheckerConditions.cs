/*
 * Builds the threshold tests used by animation checkers and turns a unit value into a score where
 * 1 or more means the test passes. CheckerCondition holds one threshold and a scoring function.
 * Its static factories group conditions into a CheckerConditions list, whose Check merges several
 * scores under ANY or ALL rules.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LorbeRel.Face
{
    internal class CheckerConditions : List<CheckerCondition>
    {
        public enum Behaviour
        {
            ANY,
            ALL
        }

        /// <summary>
        /// Only the params constructor sets this; single-condition lists keep ALL, and Check never
        /// consults it for them.
        /// </summary>
        private Behaviour behaviour = Behaviour.ALL;
        private List<float> _tempValues = new List<float>();

        public CheckerConditions(CheckerCondition condition)
        {
            Add(condition);
        }

        public CheckerConditions(Behaviour behaviour, params CheckerCondition[] conditions)
        {
            this.behaviour = behaviour;
            foreach (var c in conditions)
            {
                Add(c);
            }
        }

        public float Check(float value, float min, float max)
        {
            _tempValues.Clear();
            switch (Count)
            {
                case 0:
                    return 0;
                // A lone condition returns its raw, uncapped score.
                case 1:
                    {
                        var c = this.First();
                        return c.OperatorFunction(value, c.CheckValue, min, max);
                    }
                default:
                    {
                        // Each score is capped at 2 so one far-off value cannot dominate the
                        // average.
                        _tempValues = this.Select(c => Mathf.Min(c.OperatorFunction(value, c.CheckValue, min, max), 2)).ToList();
                        switch (behaviour)
                        {
                            case Behaviour.ANY:
                                {
                                    // FirstOrDefault yields 0 when no score reaches 1, and the
                                    // next line treats that as none passing. Otherwise the first
                                    // passing score is returned as it is.
                                    var val = _tempValues.Where(v => v >= 1).FirstOrDefault();
                                    return val != 0 ? val : _tempValues.Sum(v => v) / _tempValues.Count;
                                }  
                            case Behaviour.ALL:
                                // This merge matches BaseFaceDetector.Detect: for example, 1.5 and
                                // 0.5 give (1 + 0.5) / 2 = 0.75.
                                return _tempValues.All(v => v >= 1) ? _tempValues.Sum(v => v) / _tempValues.Count : _tempValues.Sum(v => Mathf.Min(v, 1)) / _tempValues.Count;
                            default:
                                return _tempValues.Sum(v => v) / _tempValues.Count;
                        }
                        
                    }   
            }
        }
    }

    internal class CheckerCondition
    {
        private static ConditionOperator GREATER
        {
            get
            {
                // Ratio of the value's distance above the floor to the threshold's distance above
                // it: floor 0, threshold 0.5 and value 0.75 give 1.5.
                return (a, b, min, max) =>
                {
                    return (a - min) / (b - min);
                };
            }
        }

        private static ConditionOperator LESS
        {
            get
            {
                // Mirror of GREATER, measured down from the ceiling: ceiling 1, threshold 0.4 and
                // value 0.1 give 0.9 / 0.6 = 1.5.
                return (a, b, min, max) =>
                {
                    return (max - a) / (max - b);
                };
            }
        }

        private static ConditionOperator EQUAL
        {
            get
            {
                return (a, b, min, max) =>
                {
                    // An exact float match scores 1 and anything else scores 0; floor and ceiling
                    // are ignored.
                    return a == b ? 1 : 0;
                };
            }
        }

        private static ConditionOperator NOT_EQUAL
        {
            get
            {
                return (a, b, min, max) =>
                {
                    return a == b ? 0 : 1;
                };
            }
        }

        public float CheckValue;

        public ConditionOperator OperatorFunction;

        public CheckerCondition(float _checkValue, ConditionOperator _operator)
        {
            CheckValue = _checkValue;
            OperatorFunction = _operator;
        }

        /// <summary>
        /// Both sides must hold: the value scores against minValue from below and against maxValue
        /// from above.
        /// </summary>
        public static CheckerConditions InRange(float minValue, float maxValue)
        {
            return new CheckerConditions(CheckerConditions.Behaviour.ALL, new CheckerCondition(minValue, GREATER), new CheckerCondition(maxValue, LESS));
        }

        /// <summary>
        /// Either side is enough: a value below minValue or above maxValue passes.
        /// </summary>
        public static CheckerConditions OutRange(float minValue, float maxValue)
        {
            return new CheckerConditions(CheckerConditions.Behaviour.ANY, new CheckerCondition(minValue, LESS), new CheckerCondition(maxValue, GREATER));
        }

        public static CheckerConditions GreaterThan(float value)
        {
            return new CheckerConditions(new CheckerCondition(value, GREATER));
        }
        public static CheckerConditions LessThan(float value)
        {
            return new CheckerConditions(new CheckerCondition(value, LESS));
        }

        public static CheckerConditions Equal(float value)
        {
            return new CheckerConditions(new CheckerCondition(value, EQUAL));
        }

        public static CheckerConditions NotEqual(float value)
        {
            return new CheckerConditions(new CheckerCondition(value, NOT_EQUAL));
        }
    }
}
