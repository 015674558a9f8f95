/*
 * Holds which capture kinds are enabled and a CaptureModeHierarchy list of CaptureMode values;
 * CaptureMode sits in LorbeRel, outside the Model namespace.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using LorbeRel.Database.Interface;
using LorbeRel.Database;

namespace LorbeRel.Model
{
	[Serializable]
	public partial class MMCaptureOption
	{
		public bool EnablePhoto { set; get; }
		public bool EnableVideo { set; get; }
		public bool EnableGIF { set; get; }

		public List<CaptureMode> CaptureModeHierarchy;
	}
}

namespace LorbeRel
{
	public enum CaptureMode
	{
		PhotoMode,
		VideoMode,
		GIF
	}
}
