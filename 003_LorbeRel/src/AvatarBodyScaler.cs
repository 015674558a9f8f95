/*
 * Drives the thin and fat blend shapes of an avatar's skinned meshes from a Kinect user's body
 * measurements. Each frame, AvatarBodyScaler follows the player id of the AvatarController on the
 * same object. When that id changes, it restarts A-pose gesture detection. Once the user holds the
 * pose and a measurement is available, it takes a BodyMeasurement from BodyMeasurementManager and
 * passes its ratios to the shared user size manager. The ratios read back from that manager are
 * mapped onto blend weights between 0 and 100. BodyMeasurement is a list of raw measurements that
 * computes and caches its ratios, proportion and shape on first read.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.UI;
using KinectLibs;

namespace LorbeRel
{
    public class AvatarBodyScaler : MonoBehaviour
    {
        /// <summary>
        /// Invoked from Start with the new scaler, so listeners hear about each scaler once it is
        /// live.
        /// </summary>
        public static AvatarBodyScalerEvent OnAvatarBodyScalerAdded = new AvatarBodyScalerEvent();

        /// <summary>
        /// Set by CheckBlendShape in Start. While it is false, Update returns at once and the
        /// meshes are never touched.
        /// </summary>
        [NonSerialized]
        public bool HasBlendShape = false;
        private bool _isEnabled = true;
        /// <summary>
        /// The setter calls EnableChanged only when the value actually changes, so assigning the
        /// same value again does no mesh work.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    EnableChanged();
                }
            }
        }

        public Text ButtonLabel;
        public bool IsDebug = false;
        /// <summary>
        /// Matched case-insensitively anywhere in a blend shape name. A name containing both keys
        /// is treated as thin, because the thin check comes first.
        /// </summary>
        public string ThinKey = "S_";
        public string FatKey = "L_";
        /// <summary>
        /// Divisor that turns the OverallWidth values into ratios comparable with the measured
        /// ones.
        /// </summary>
        public float BodyHeight = 50f;

        /// <summary>
        /// Holds one signed value for the debug display: the negated thin weight, or the positive
        /// fat weight.
        /// </summary>
        float[] BlendValue;
        public BodyValues ShoulderWidth;
        public BodyValues WaistWidth;
        public BodyValues HipWidth;
        /// <summary>
        /// With BodyHeight 50, these defaults give reference ratios 26.2/50 = 0.524, 30/50 = 0.6
        /// and 37.5/50 = 0.75.
        /// </summary>
        public BodyValues OverallWidth = new BodyValues()
        {
            Thin = 26.2f,
            Normal = 30f,
            Fat = 37.5f
        };

        /// <summary>
        /// Set when the tracked user changes or Invalidate is called. A new measurement is only
        /// taken while it is set.
        /// </summary>
        bool _invalidate = false;
        AvatarController avatarController;
        /// <summary>
        /// Both managers are read from the interop singleton when the component is created, so it
        /// must exist by then. Update reads the size manager afresh each frame instead.
        /// </summary>
        IKinectManager kinectManager = DorvaRoInterop.Instance.KinectManager;
        IUserSizeManager UserSizeManager = DorvaRoInterop.Instance.UserSizeManager;

        public bool showBodyMeasurement;
        private BodyMeasurement bodyMeasurement;
        List<float> MinRatios = new List<float>();
        private SkinnedMeshRenderer[] MeshRenderers;

        /// <summary>
        /// Zero means no user is being followed. The same value is written to the shared manager
        /// when the avatar has no player.
        /// </summary>
        private long currentUserId = 0;
        void Start()
        {
            OnAvatarBodyScalerAdded.Invoke(this);
            UserSizeManager.AddBodyScaler(this);
            avatarController = GetComponent<AvatarController>();
            if (ButtonLabel)
                ButtonLabel.text = IsEnabled ? "Disable" : "Enable";

            // Renderers are collected once here, so meshes added under the avatar later are not
            // scaled. CheckBlendShape needs this array, so it runs after.
            MeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();

            CheckBlendShape();
        }

        public void ToggleEnable()
        {
            IsEnabled = !IsEnabled;

            if (ButtonLabel)
                ButtonLabel.text = IsEnabled ? "Disable" : "Enable";
        }


        void Update()
        {
            if (!HasBlendShape)
            {
                return;
            }

            IUserSizeManager userSizeManager = DorvaRoInterop.Instance.UserSizeManager;

            if (avatarController && (avatarController.playerId != 0))
            {
                if (currentUserId != avatarController.playerId)
                {
                    // Detection for the previous id is dropped before switching, so only the
                    // followed user is watched for the A-pose. On the first change this is called
                    // with id 0.
                    kinectManager.DeleteGesture(currentUserId, KinectLibs.Gestures.Apose);

                    Debug.Log("CHANGE ID FROM " + currentUserId + " to " + avatarController.playerId);
                    currentUserId = avatarController.playerId;
                    _invalidate = true;

                    // Clears the old user's weights and cached ratios so the previous body is not
                    // shown on the new user.
                    ResetBlendShapeValue();
                    kinectManager.DetectGesture(currentUserId, KinectLibs.Gestures.Apose);
                }

                // The shared manager keeps a single current user id. When it differs, its stored
                // measurement is reset before the id is taken over.
                if (currentUserId != userSizeManager.CurrentBodyScaleUserId)
                {
                    userSizeManager.ResetBodyScaleMeasurement();
                    userSizeManager.CurrentBodyScaleUserId = currentUserId;
                }

                // A measurement is taken only while the user holds a completed A-pose, so the
                // ratios come from a known stance.
                if (_invalidate && userSizeManager.MeasureAvailable(currentUserId) && CheckAvatarPos())
                {
                    UpdateBodyScaler();
                }

                // The ratios are copied from the shared manager, so every scaler shows the same
                // user's result and clearing a scaler's copy keeps the measurement. An empty list
                // keeps the base shape.
                MinRatios = userSizeManager.CurrentBodyRatio.ToList();
                if (IsEnabled && MinRatios.Count != 0)
                {
                    UpdateBlendShape();
                }
                else
                {
                    ResetBlendShapeValue();
                }
            }
            else
            {
                // With no player, the avatar returns to its base shape and the shared manager is
                // told no user is current.
                currentUserId = 0;
                userSizeManager.CurrentBodyScaleUserId = currentUserId;
                ResetBlendShapeValue();
            }
        }

        /// <summary>
        /// Disabling zeros every blend weight but keeps MinRatios, so enabling again can reapply
        /// them at once.
        /// </summary>
        void EnableChanged()
        {
            if (IsEnabled)
            {
                UpdateBlendShape();
            }
            else
            {
                Mesh meshTemp;
                foreach (SkinnedMeshRenderer MeshRenderer in MeshRenderers)
                {
                    meshTemp = MeshRenderer.sharedMesh;
                    if (meshTemp.blendShapeCount > 0)
                    {
                        for (int i = 0; i < meshTemp.blendShapeCount; i++)
                        {
                            MeshRenderer.SetBlendShapeWeight(i, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first blend shape name of each mesh is checked for ThinKey or FatKey. One
        /// matching renderer is enough.
        /// </summary>
        void CheckBlendShape()
        {
            bool hasBlendShape = false;
            if (MeshRenderers != null && MeshRenderers.Length > 0)
            {
                hasBlendShape = MeshRenderers.Any(renderer => renderer.sharedMesh.blendShapeCount > 0
                                                              && (renderer.sharedMesh.GetBlendShapeName(0).IndexOf(ThinKey, StringComparison.OrdinalIgnoreCase) != -1 ||
                                                              renderer.sharedMesh.GetBlendShapeName(0).IndexOf(FatKey, StringComparison.OrdinalIgnoreCase) != -1));
            }
            HasBlendShape = hasBlendShape;

        }

        void OnDestroy()
        {
            UserSizeManager.RemoveBodyScaler(this);
        }
        /// <summary>
        /// With IsDebug on, draws at the top left the reference width ratios, the driving ratio and
        /// the blend value. Once a measurement exists, it also draws each entry at the top right,
        /// labeled by its MeasurementType.
        /// </summary>
        void OnGUI()
        {
            if (!IsDebug)
                return;
            string stringDebug = "";
            stringDebug += "Overall" + Environment.NewLine;
            stringDebug += (OverallWidth.Thin / BodyHeight).ToString("F2") + " -- " + (OverallWidth.Normal / BodyHeight).ToString("F2") + " -- " + (OverallWidth.Fat / BodyHeight).ToString("F2") + Environment.NewLine;
            stringDebug += "Ratio: " + (MinRatios.Count > 1 ? MinRatios[1].ToString("F2") : "") + Environment.NewLine;
            stringDebug += "Blend Value: " + (BlendValue != null ? BlendValue[0].ToString("F0") : "") + Environment.NewLine;


            GUI.skin.box.fontSize = 20;
            GUI.skin.box.alignment = TextAnchor.UpperLeft;
            GUI.Box(new Rect(10, 10, 250, 100), stringDebug);

            if (bodyMeasurement != null)
            {
                string stringMeasurement = "";
                for (int i = 0; i < bodyMeasurement.Count; i++)
                    stringMeasurement += ((BodyMeasurementManager.MeasurementType)i) + ": " + bodyMeasurement[i].ToString("F2") + "M" + Environment.NewLine;

                GUI.skin.box.fontSize = 18;
                GUI.skin.box.alignment = TextAnchor.UpperRight;
                GUI.Box(new Rect(Screen.width - 10 - 230, 10, 230, 580), stringMeasurement);
            }
        }

        /// <summary>
        /// Requests a fresh measurement the next time the user is in a completed A-pose.
        /// </summary>
        public void Invalidate()
        {
            _invalidate = true;
        }

        /// <summary>
        /// Gate for measuring: false without a Kinect manager, otherwise whether the current user's
        /// A-pose gesture has completed.
        /// </summary>
        bool CheckAvatarPos()
        {
            if (kinectManager == null)
                return false;

            return kinectManager.IsGestureComplete(currentUserId, KinectLibs.Gestures.Apose, true);
        }

        bool JointIsTracked(int jointIndex)
        {
            return true;
        }

        Vector3 GetJointPos(int jointIndex)
        {
            return kinectManager.GetJointPosition(currentUserId, jointIndex);
        }

        /// <summary>
        /// Returns the angle in degrees, from -180 to 180, of the line between the points in the
        /// x-y plane, measured from the +x axis. From (0,0) to (0,1) gives 90.
        /// </summary>
        protected float GetJointAngle2D(Vector3 from, Vector3 to)
        {
            float signedAngle;
            float deltaX = to.x - from.x;

            signedAngle = Mathf.Atan2(to.y - from.y, deltaX) * 180f / Mathf.PI;
            return signedAngle;
        }

        /// <summary>
        /// Fetches this user's measurement, reads its lazily computed ratios and hands them to the
        /// shared manager, whose CurrentBodyRatio Update reads back.
        /// </summary>
        void UpdateBodyScaler()
        {
            BodyMeasurementManager bodyMeasurementManager = BodyMeasurementManager.Instance;
            if (bodyMeasurementManager)
                bodyMeasurement = bodyMeasurementManager.GetBodyMeasurements(currentUserId);

            var bodyRatios = bodyMeasurement.BodyRatios;
            UserSizeManager.InsertBodyScaleAndGetMinimium(currentUserId, bodyRatios);

        }
        void UpdateBlendShape()
        {
            // An empty or all-zero set of ratios counts as no measurement, so the avatar goes back
            // to its base shape instead of being pushed to full thin.
            if (MinRatios.Count == 0 || MinRatios[0] == 0 && MinRatios[1] == 0 && MinRatios[2] == 0)
            {
                ResetBlendShapeValue();
                return;
            }
            float blendValueThin;
            float blendValueFat;

            // Index 1 drives the shape. With default widths, a ratio of 0.55 gives thin
            // (0.55-0.6)/(-0.076) ≈ 0.66, so 66, while fat clamps to 0. A ratio of 0.69 gives thin
            // 0 and fat 0.09/0.15 = 0.6, so 60.
            blendValueThin = GetWidthRatio(MinRatios[1], OverallWidth.Normal, OverallWidth.Thin, BodyHeight) * 100;
            blendValueFat = GetWidthRatio(MinRatios[1], OverallWidth.Normal, OverallWidth.Fat, BodyHeight) * 100;
            // At most one of the two weights is nonzero, so the sign records which side applied. A
            // ratio of exactly 0.6 gives 0.
            BlendValue = new float[1] { (blendValueThin != 0) ? -blendValueThin : blendValueFat };
            string blendShapeName;
            foreach (SkinnedMeshRenderer MeshRenderer in MeshRenderers)
            {
                if (MeshRenderer.sharedMesh.blendShapeCount > 0)
                {
                    for (int i = 0; i < MeshRenderer.sharedMesh.blendShapeCount; i++)
                    {
                        blendShapeName = MeshRenderer.sharedMesh.GetBlendShapeName(i);
                        // Each shape gets the weight for the key it matches. Shapes matching
                        // neither key keep their current weight.
                        if (blendShapeName.IndexOf(ThinKey, StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            MeshRenderer.SetBlendShapeWeight(i, blendValueThin);
                        }
                        else if (blendShapeName.IndexOf(FatKey, StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            MeshRenderer.SetBlendShapeWeight(i, blendValueFat);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Besides zeroing weights, this drops the measurement, the copied ratios and the debug
        /// value, which also hides the measurement panel in OnGUI.
        /// </summary>
        void ResetBlendShapeValue()
        {
            foreach (SkinnedMeshRenderer MeshRenderer in MeshRenderers)
            {
                if (MeshRenderer.sharedMesh.blendShapeCount > 0)
                {
                    for (int i = 0; i < MeshRenderer.sharedMesh.blendShapeCount; i++)
                    {
                        MeshRenderer.SetBlendShapeWeight(i, 0);
                    }
                }
            }
            bodyMeasurement = null;
            MinRatios.Clear();
            BlendValue = null;
        }


        /// <summary>
        /// Maps a ratio onto 0..1 along the span from fromWidth/height to toWidth/height. Values
        /// beyond toWidth clamp to 1, and values on the other side of fromWidth clamp to 0.
        /// </summary>
        float GetWidthRatio(float value, float fromWidth, float toWidth, float height)
        {
            var from = fromWidth / height;
            var to = toWidth / height - from;

            float result = (value - from) / (to);

            return Mathf.Clamp(result, 0f, 1f);
        }

    }

    /// <summary>
    /// Raw measurements, indexed in the order of BodyMeasurementManager.MeasurementType as the
    /// debug panel reads them, with derived values computed on demand.
    /// </summary>
    public class BodyMeasurement : List<float>
    {
        /// <summary>
        /// Each flag marks whether its value has been computed. A getter computes the value on
        /// first read and caches it, so later changes to the list are not reflected until the
        /// matching Invalidate method runs.
        /// </summary>
        bool isBodyRatioInitialized = false;
        bool isBodyProportionInitialized = false;
        bool isBodyShapeInitialized = false;
        private List<float> _bodyRatios;
        private int _bodyProportionIndex;
        private int _bodyShapeIndex;

        public List<float> BodyRatios
        {
            get
            {
                if (!isBodyRatioInitialized)
                {
                    InvalidateBodyRatios();
                }

                return _bodyRatios;
            }
            // Setters store the value but leave the flag unset, so the first read afterward still
            // replaces it with a computed value.
            set
            {
                _bodyRatios = value;
            }
        }
        public int BodyProportionInt
        {
            get
            {
                if (!isBodyProportionInitialized)
                {
                    InvalidateBodyProportion();
                }

                return _bodyProportionIndex;
            }
            set
            {
                _bodyProportionIndex = value;
            }
        }
        public BodyMeasurementManager.BodyProportion BodyProportion
        {
            get
            {
                return (BodyMeasurementManager.BodyProportion)BodyProportionInt;
            }
            set
            {
                _bodyProportionIndex = (int)value;
            }
        }
        public int BodyShapeInt
        {
            get
            {
                if (!isBodyShapeInitialized)
                {
                    InvalidateBodyShape();
                }

                return _bodyShapeIndex;
            }
            set
            {
                _bodyShapeIndex = value;
            }
        }
        public BodyMeasurementManager.BodyShape BodyShape
        {
            get
            {
                return (BodyMeasurementManager.BodyShape)BodyShapeInt;
            }
            set
            {
                _bodyShapeIndex = (int)value;
            }
        }

        /// <summary>
        /// Recomputes proportion and shape but leaves the cached ratios unchanged.
        /// </summary>
        public void MeasureProportionAndShape()
        {
            InvalidateBodyProportion();
            InvalidateBodyShape();
        }

        /// <summary>
        /// Needs BodyMeasurementManager.Instance to exist. The manager computes the ratios from
        /// this list's current entries.
        /// </summary>
        public void InvalidateBodyRatios()
        {
            var bodyMeasurementManager = BodyMeasurementManager.Instance;

            BodyRatios = bodyMeasurementManager.MeasureBodyRatios(this);

            isBodyRatioInitialized = true;
        }
        public void InvalidateBodyProportion()
        {
            var bodyMeasurementManager = BodyMeasurementManager.Instance;

            BodyProportionInt = bodyMeasurementManager.MeasureBodyProportion(this);

            isBodyProportionInitialized = true;
        }
        public void InvalidateBodyShape()
        {
            var bodyMeasurementManager = BodyMeasurementManager.Instance;

            BodyShapeInt = bodyMeasurementManager.MeasureBodyShape(this);

            isBodyShapeInitialized = true;
        }
    }
}
