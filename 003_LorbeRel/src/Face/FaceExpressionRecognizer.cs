/*
 * Turns the tracked user's face animation units into scores for a set of facial expressions, at
 * most once per rendered frame. Constructors register this object with the face tracking manager
 * and build one FaceExpressionResult per distinct expression, with Neutral first. GetResult,
 * GetResults and the IsWearingGlasses getter all trigger RecognizeFaceExpression, which checks
 * Time.frameCount so repeated calls in one frame reuse that frame's state. Each pass takes a
 * majority vote on the glasses flag, lets every result update its smoothed score, then sets each
 * result's share of the total and picks the strongest detected expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KinectLibs;
using UnityEngine;

namespace LorbeRel.Face
{
    public class FaceExpressionRecognizer : IDisposable, IHdFaceTool
    {
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// When false, Neutral is left out of the total and its OverallPercentage is 0.
        /// </summary>
        public bool OverallIncludeNeutral = true;

        private List<FacialExpression> FaceExpressions;

        private IFaceTrackingManager _faceManager;

        private IFaceTrackingManager FaceManager
        {
            get
            {
                if (_faceManager == null)
                {
                    InitialFaceManager();
                }

                return DorvaRoInterop.Instance.FaceTrackingManager;
            }
        }

        private bool HasUser
        {
            get
            {
                IKinectManager kinect = DorvaRoInterop.Instance.KinectManager;
                return kinect != null && kinect.IsUserDetected();
            }
        }

        /// <summary>
        /// Window length given to each result as StableValue; the setter clamps to 0..10 and pushes
        /// it to existing results, and results built later read it at construction.
        /// </summary>
        private int _stabilizer = 5;
        public int Stabilizer
        {
            get { return _stabilizer; }
            set
            {
                _stabilizer = Mathf.Clamp(value, 0, 10);
                ExpressionResults.ForEach(r => { r.StableValue = _stabilizer; });
            }
        }
        private List<FaceExpressionResult> ExpressionResults = new List<FaceExpressionResult>();
        private FaceExpressionResult ExpressionResult = FaceExpressionResult.NoResult;
        public FaceExpressionResult LatestExpressionResult;

        private bool _isWearingGlasses; 

        /// <summary>
        /// Number of recent glasses readings kept for the vote; 0 keeps only the latest one.
        /// </summary>
        private int glassesCheckingCount = 20;

        private readonly List<bool> glassesCheckingValue = new List<bool>();

        public bool IsWearingGlasses
        {
            get
            {
                RecognizeFaceExpression();
                return _isWearingGlasses;
            }
            set
            {
                // Appends the reading, trims to the newest glassesCheckingCount, then reports true
                // when at least half are true, e.g. 10 true out of 20 gives 0.5 and counts as
                // glasses.
                glassesCheckingValue.Add(value);
                if (glassesCheckingCount != 0)
                {
                    glassesCheckingValue.RemoveRange(0, Math.Max(0, glassesCheckingValue.Count - glassesCheckingCount));    
                }
                else
                {
                    glassesCheckingValue.RemoveRange(0, Math.Max(0, glassesCheckingValue.Count - 1));
                }

                _isWearingGlasses = glassesCheckingValue.Sum(v => v ? 1 : 0f) / glassesCheckingValue.Count >= 0.5f;
            }
        }

        /// <summary>
        /// Registers only when a manager exists; while _faceManager stays null, the FaceManager
        /// getter calls this again.
        /// </summary>
        void InitialFaceManager()
        {
            _faceManager = DorvaRoInterop.Instance.FaceTrackingManager;
            if (_faceManager != null)
            {
                FaceManager.AddHDFaceScript(this);
            }    
        }

        public FaceExpressionRecognizer() : this(FaceDetectorSet.NormalSet)
        {
        }

        public FaceExpressionRecognizer(FaceDetectorSet set)
        {
            InitialFaceManager();
            SetupGestureDetectorSet(set);
            InitializeFaceDetector();
        }

        public FaceExpressionRecognizer(List<FacialExpression> faceExpressions)
        {
            InitialFaceManager();
            SetupGestureDetectorSet(faceExpressions);
            InitializeFaceDetector();
        }

        public void SetupGestureDetectorSet(FaceDetectorSet set)
        {
            SetupGestureDetectorSet(FaceExpressionUtils.GetGestureTypeList(set));
        }

        /// <summary>
        /// Rebuilding the results discards every expression's smoothing history.
        /// </summary>
        public void SetupGestureDetectorSet(List<FacialExpression> faceExpressions)
        {
            FaceExpressions = faceExpressions;
            InitializeFaceDetector();
        }

        private void InitializeFaceDetector()
        {
            ExpressionResults.Clear();
            // Neutral goes in first so a Neutral entry in the list is skipped as a duplicate, and
            // it is the entry that scores 1 when no face data arrives.
            ExpressionResults.Add(new FaceExpressionResult(FacialExpression.Neutral, FaceExpressionUtils.GetDetectorByType(FacialExpression.Neutral)) {StableValue = _stabilizer});
            foreach (var FaceExpression in FaceExpressions)
            {
                // Duplicate expressions in the list produce a single result.
                if (ExpressionResults.All(r => r.Expression != FaceExpression))
                {
                    ExpressionResults.Add(new FaceExpressionResult(FaceExpression, FaceExpressionUtils.GetDetectorByType(FaceExpression)) {StableValue = _stabilizer});
                }
            }
        }

        private int LastProcessFrame = 0;
        private void RecognizeFaceExpression()
        {
            if(LastProcessFrame == Time.frameCount)
            { return; }
            LastProcessFrame = Time.frameCount;

            // Short-circuiting means the glasses property is queried only when a user is present
            // and a manager exists.
            bool isWearingGlasses = HasUser && FaceManager != null && FaceManager.GetMainUserFaceProperty((int)KinectFaceProperty.WearingGlasses);
            if (isWearingGlasses)
            {
                Vector3 headXYZ = FaceManager.GetHeadRotation(true).eulerAngles;

                // Euler angles arrive in 0..360; values above 180 become negative, e.g. 350
                // becomes -10, so the 25 degree test measures distance from facing forward.
                headXYZ.x = headXYZ.x > 180 ? headXYZ.x - 360 : headXYZ.x;
                headXYZ.y = headXYZ.y > 180 ? headXYZ.y - 360 : headXYZ.y;
                headXYZ.z = headXYZ.z > 180 ? headXYZ.z - 360 : headXYZ.z;
                
                // A glasses reading counts only when every axis is within 25 degrees; a turned
                // head records false for this frame's vote.
                isWearingGlasses &= (Mathf.Abs(headXYZ.x) < 25f && Mathf.Abs(headXYZ.y) < 25f && Mathf.Abs(headXYZ.z) < 25f);
            }
            IsWearingGlasses = isWearingGlasses;

            // Without animation units, Neutral is forced to 1 and all others to 0, yet the
            // reported winner is NoResult rather than the Neutral result.
            if (!HasUser || FaceManager == null || !FaceManager.IsGotAU())
            {
                ExpressionResults.ForEach(r =>
                {
                    bool neutral = r.Expression == FacialExpression.Neutral;
                    r.ExpressionValue = neutral ? 1 : 0;
                    r.OverallPercentage = neutral ? 1 : 0;
                });
                ExpressionResult = FaceExpressionResult.NoResult;
                return;
            }
            Dictionary<FaceShapeAnimations, float> faceAnimationUnits = FaceManager.GetMainUserAnimUnits();
            ExpressionResults.ForEach(r =>
            {
                r.Check(faceAnimationUnits);
            });
            // E.g. Neutral 0.5 and Surprise 1.5 give total 2, so shares of 0.25 and 0.75;
            // excluding Neutral gives total 1.5 and Surprise 1.
            float total = ExpressionResults.Sum(r => !OverallIncludeNeutral && r.Expression == FacialExpression.Neutral ? 0 : r.ExpressionValue);
            ExpressionResults.ForEach(r =>
            {
                r.OverallPercentage = (!OverallIncludeNeutral && r.Expression == FacialExpression.Neutral) || total == 0 ? 0 : r.ExpressionValue / total;
            });
            // Only results whose smoothed value reaches 1 qualify; on a tie the earlier list entry
            // wins because OrderByDescending keeps input order.
            ExpressionResult = ExpressionResults.Where(r => r.IsDetected).OrderByDescending(r => r.ExpressionValue).FirstOrDefault();
            if (ExpressionResult == null)
            {
                ExpressionResult = FaceExpressionResult.NoResult;
            }
        }
        public FaceExpressionResult GetResult()
        {
            RecognizeFaceExpression();
            return ExpressionResult;
        }

        public List<FaceExpressionResult> GetResults()
        {
            RecognizeFaceExpression();
            // Returns the live list, whose entries change on the next frame's recognition.
            return ExpressionResults;
        }

        public void Dispose()
        {
            FaceManager?.RemoveHDFaceScript(this);
            IsDisposed = true;
        }
    }
}
