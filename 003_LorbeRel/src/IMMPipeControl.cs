/*
 * Event hub and command sender between parts of the program. Listeners subscribe by pipe event
 * with string callbacks, by MME event with argument objects, or by mobile command event, and each
 * can be removed singly. Commands go out keyed by one of several command enums or by a raw string,
 * and carry a string parameter or a data object.
 */
using System;
using System.Linq.Expressions;
using UnityEngine.Events;

namespace LorbeRel
{
    public interface IMMPipeControl
    {
        void AddListener(MMPipeEvent _event, UnityAction<string> action);
		void AddMMEListener(MMEEvent _event, UnityAction<MMEArgs> acation);
		void RemoveMMEListener(MMEEvent _event, UnityAction<MMEArgs> action);
		void AddMMMobileCommandEventListener(MMMobileCommandEvent _event, UnityAction<string> action);
		void RemoveMMMobileCommandEventListener(MMMobileCommandEvent _event, UnityAction<string> action);
        void RemoveListener(MMPipeEvent _event, UnityAction<string> action);
        /// <summary>
        /// Clears every listener of one pipe event; MME and mobile command listeners have no
        /// matching clear call here.
        /// </summary>
        void ClearListener(MMPipeEvent _event);

        void SendCommand(MMPipeCommand command, string parameter = "");
        void SendCommand(MMCommand command, Model.CommandData data);
        void SendCommand(MMCommand command, string parameter = "");

        void SendMMACommand(MMACommand mmaCommand, object data);
		void SendMMACommand(MMACommand mmaCommand, string parameter = "");

        void SendCommand(string command, string parameter = "");
        void RaisePropertyChanged(string key, string value);
		string GetMemberName<T>(Expression<Func<T>> memberExpression);
    }
}
