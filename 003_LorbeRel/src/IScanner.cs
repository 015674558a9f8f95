/*
 * Scanner that reads a webcam through a parser and raises events when its status changes and when
 * it is ready. Scan reports through a callback with two strings, and Update, Stop and Destroy
 * drive its lifetime.
 */
using System;

using UnityEngine;

namespace LorbeRel
{
	public interface IScanner
    {
        // Events        
        event EventHandler StatusChanged;
        event EventHandler OnReady;

        // Properties
        ScannerStatus Status { get; }
        IParser Parser { get; }
        IWebcam Camera { get; }
        ScannerSettings Settings { get; }

        // Methods
		void Scan(Action<string, string> Callback);
        void Stop();
        void Update();
        void Destroy();
    }
}
