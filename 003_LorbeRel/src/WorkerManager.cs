using System;
using System.Collections;
using UnityEngine;

namespace LorbeRel
{
    /// <summary>
    /// Runs background jobs on the frame loop. A worker runs its job after the first delay, then
    /// again after however many seconds the job returns; a return of 0 or less ends the worker.
    /// </summary>
    public class WorkerManager : ManagerBehaviour<WorkerManager>
    {
        protected override void Awake()
        {
            if (!_instance) _instance = this;
        }

        public Coroutine StartWorkerWithDynamicDelay(Func<float> work, float firstDelaySeconds)
        {
            return StartCoroutine(RunWorker(work, firstDelaySeconds));
        }

        IEnumerator RunWorker(Func<float> work, float delay)
        {
            if (work == null) yield break;
            if (delay > 0f) yield return new WaitForSeconds(delay);
            while (true)
            {
                delay = work();
                if (delay <= 0f) yield break;
                yield return new WaitForSeconds(delay);
            }
        }
    }
}
