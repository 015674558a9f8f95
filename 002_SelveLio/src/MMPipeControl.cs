/*
 * Passes text messages from a named pipe to listeners keyed by enum, and sends commands back as
 * "command:parameter" strings. Each Read call drives the reader, which raises PipeMessage into
 * PipesMessageHandler. That handler splits the message, parses the command as an MMPipeEvent and
 * invokes the matching event. The DorvaRoEvent entry is wired to MMEEventCalled, which splits the
 * parameter again, turns its JSON into MMEArgs and invokes the MMEEvent listeners. Commands that
 * are not MMPipeEvent names go to the MMMobileCommandEvent listeners instead. Every send overload
 * ends in SendCommand(string, string).
 */
using LorbeRel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A pipe control for communication with server
/// </summary>
public class MMPipeControl : IMMPipeControl
{
    /// <summary>
    /// Each constructor call overwrites this, so Instance returns the most recently constructed
    /// object.
    /// </summary>
    protected static MMPipeControl instance;

    private PipeClient _pipeClientSender;
    /// <summary>
    /// Also used as the lock object in Read.
    /// </summary>
    private volatile PipeClientIn _pipeClientReader;

    /// <summary>
    /// Entries are created on first AddListener; the remove and clear methods never delete keys.
    /// </summary>
    public Dictionary<MMPipeEvent, CommandEvent> DorvaRoCommandEvents;
    public Dictionary<MMEEvent, MMECommandEvent> MMECommandEvents;
    public Dictionary<MMMobileCommandEvent, MobileCommandEvent> MobileCommandEvents;
    public static MMPipeControl Instance { get => instance; }

    public MMPipeControl()
    {
        MMPipeControl.instance = this;
        DorvaRoCommandEvents = new Dictionary<MMPipeEvent, CommandEvent>();
        // Routes every DorvaRoEvent message through MMEEventCalled, which splits the parameter a
        // second time into an MMEEvent name and JSON arguments.
        DorvaRoCommandEvents.Add(MMPipeEvent.DorvaRoEvent, new CommandEvent());
        DorvaRoCommandEvents[MMPipeEvent.DorvaRoEvent].AddListener(MMEEventCalled);
        MMECommandEvents = new Dictionary<MMEEvent, MMECommandEvent>();
        MobileCommandEvents = new Dictionary<MMMobileCommandEvent, MobileCommandEvent>();
        _pipeClientReader = new PipeClientIn(MMPipeUtils.PipeReaderName, 4096, false);
        // Attached in the constructor, so every message the reader raises passes through
        // PipesMessageHandler.
        _pipeClientReader.PipeMessage += PipesMessageHandler;
        _pipeClientSender = new PipeClient();
    }

    /// <summary>
    /// The lock lets only one thread at a time run the reader's Read. Any exception from the read
    /// is swallowed, so a failed read returns normally with nothing dispatched.
    /// </summary>
    public void Read()
    {
        try
        {
            lock (_pipeClientReader)
                _pipeClientReader.Read();
        }
        catch
        {

        }
    }
    private void PipesMessageHandler(string message)
    {
        // Splits at the first colon only, so "DorvaRoEvent:Foo:{...}" gives command "DorvaRoEvent"
        // and parameter "Foo:{...}". A leading colon (index 0) or no colon leaves the whole text
        // as the command with an empty parameter.
        int index = message.IndexOf(":");
        string command = index > 0 ? message.Substring(0, index) : message;
        string parameter = index > 0 ? message.Substring(index + 1) : "";
        Debug.Log("[PIPE MESSAGE] : " + command + ":" + parameter);
        try
        {
            // Enum.Parse throws on a name that is not an MMPipeEvent member; the outer catch then
            // passes a mobile command to its listeners and drops any other message without logging.
            MMPipeEvent mmEvent = (MMPipeEvent)System.Enum.Parse(typeof(MMPipeEvent), command);
            // DorvaRoEvent always has an entry; other parsed names are ignored until a listener
            // has been added for them.
            if (DorvaRoCommandEvents.ContainsKey(mmEvent))
            {
                try
                {
                    // A listener's exception is logged here and does not reach the outer catch, so
                    // it never falls through to mobile dispatch.
                    DorvaRoCommandEvents[mmEvent].Invoke(parameter);
                }
                catch(Exception ex)
                {
                    Debug.Log(ex);
                }
            }
        }
        catch (Exception)
        {
            MMMobileCommandEvent mobileEvent;
            // TryParse does not throw, so a command that is neither kind of event is dropped here.
            if (System.Enum.TryParse(command, out mobileEvent) && MobileCommandEvents.ContainsKey(mobileEvent))
                MobileCommandEvents[mobileEvent].Invoke(parameter);
        }
    }

    #region Event Command Handler
    /// <summary>
    /// Add a MMPipeEvent listener
    /// </summary>
    public void AddListener(MMPipeEvent _event, UnityAction<string> action)
    {
        if (!DorvaRoCommandEvents.ContainsKey(_event))
        {
            DorvaRoCommandEvents.Add(_event, new CommandEvent());
        }
        DorvaRoCommandEvents[_event].AddListener(action);
    }

    public void AddMMEListener(MMEEvent eve, UnityAction<MMEArgs> action)
    {
        if (!MMECommandEvents.ContainsKey(eve))
        {
            MMECommandEvents.Add(eve, new MMECommandEvent());
        }
        MMECommandEvents[eve].AddListener(action);
    }
    public void RemoveMMEListener(MMEEvent eve, UnityAction<MMEArgs> action)
    {
        if (MMECommandEvents.ContainsKey(eve))
        {
            MMECommandEvents[eve].RemoveListener(action);
        }
    }
    public void AddMMMobileCommandEventListener(MMMobileCommandEvent eve, UnityAction<string> action)
    {
        if (!MobileCommandEvents.ContainsKey(eve))
        {
            MobileCommandEvents.Add(eve, new MobileCommandEvent());
        }
        MobileCommandEvents[eve].AddListener(action);
    }
    public void RemoveMMMobileCommandEventListener(MMMobileCommandEvent eve, UnityAction<string> action)
    {
        if (MobileCommandEvents.ContainsKey(eve))
        {
            MobileCommandEvents[eve].RemoveListener(action);
        }
    }
    /// <summary>
    /// Uses the same first-colon split as PipesMessageHandler, so "Foo:{\"a\":1}" gives command
    /// "Foo" and parameter "{\"a\":1}".
    /// </summary>
    private void MMEEventCalled(string message)
    {
        int index = message.IndexOf(":");
        string command = index > 0 ? message.Substring(0, index) : message;
        string parameter = index > 0 ? message.Substring(index + 1) : "";
        // The value 0 marks a name that failed to parse, so an MMEEvent member whose value is 0 is
        // never dispatched. Enum.Parse also accepts numeric text, so "3" yields value 3 even when
        // no member has it.
        MMEEvent mmeEvent = (MMEEvent)0;
        try
        {
            mmeEvent = (MMEEvent)System.Enum.Parse(typeof(MMEEvent), command);
        }
        catch
        {

        }
        if (mmeEvent != 0)
        {
            Debug.Log(string.Format("Call Event {0}, Parameter - {1}", command, parameter));
            MMEArgs e = new MMEArgs();
            // An empty parameter gives a fresh MMEArgs. Invalid JSON is logged and replaced by a
            // fresh MMEArgs, so listeners are still called.
            if (!string.IsNullOrEmpty(parameter))
            {
                try
                {
                    e = JsonConvert.DeserializeObject<MMEArgs>(parameter);
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.Message);
                    e = new MMEArgs();
                }

            }
            Debug.Log("MMECommandEvents.ContainsKey(mmeEvent):" + MMECommandEvents.ContainsKey(mmeEvent));
            if (MMECommandEvents.ContainsKey(mmeEvent))
            {
                try
                {
                    MMECommandEvents[mmeEvent].Invoke(e);
                }
                catch (Exception ex)
                {
                    Debug.Log(ex);
                }
            }


        }
    }

    /// <summary>
    /// Remove a MMPipeEvent listener
    /// </summary>
    public void RemoveListener(MMPipeEvent _event, UnityAction<string> action)
    {
        if (DorvaRoCommandEvents.ContainsKey(_event))
        {
            DorvaRoCommandEvents[_event].RemoveListener(action);
        }
    }

    public void ClearListener(MMPipeEvent _event)
    {
        if (DorvaRoCommandEvents.ContainsKey(_event))
        {
            // The event stays, emptied, so a later AddListener or message for it still finds it.
            DorvaRoCommandEvents[_event].RemoveAllListeners();
        }
    }

    #endregion


    #region Send Command Handler
    /// <summary>
    /// Send a command to server
    /// </summary>
    public void SendCommand(MMPipeCommand command, string parameter = "")
    {
        // The enum member's name becomes the command text on the wire.
        SendCommand(command.ToString(), parameter);
    }

    public void SendMMACommand(MMACommand mmaCommand, object data)
    {
        // The object is serialized to JSON before being nested into the MMA message.
        SendMMACommand(mmaCommand, JsonConvert.SerializeObject(data));
    }


    public void SendMMACommand(MMACommand mmaCommand, string parameter = "")
    {
        // Nests the subcommand inside the parameter. For example, SendMMACommand(x, "{}") sends
        // "MMA:" + x + ":{}", and an empty parameter still leaves the trailing colon after the
        // subcommand name.
        SendCommand(MMPipeCommand.MMA.ToString(), mmaCommand.ToString() + ":" + parameter);
    }


    /// <summary>
    /// Send a command with serialized data to server
    /// </summary>
    public void SendCommand(MMCommand command, LorbeRel.Model.CommandData data)
    {
        Debug.Log(command.ToString());
        SendCommand(command.ToString(), JsonConvert.SerializeObject(data));
    }


    public void SendCommand(MMCommand command, string parameter = "")
    {
        SendCommand(command.ToString(), parameter);
    }

    /// <summary>
    /// Send a string comaand to server
    /// </summary>
    public void SendCommand(string command, string parameter = "")
    {
        Debug.Log("SendCommand");
        // The colon is always appended, so SendCommand("MMA") sends "MMA:" with an empty
        // parameter.
        _pipeClientSender.Send(command + ":" + parameter);
    }

    public void RaisePropertyChanged(string key, string value)
    {
        // Key and value are joined without escaping, so key "Speed" and value "3" send
        // "CHANGEPROPERTY:Key:Speed,Value:3". Commas or colons inside them pass through unchanged.
        SendCommand(MMPipeCommand.CHANGEPROPERTY, "Key:" + key + ",Value:" + value);
    }
    #endregion
    /// <summary>
    /// Returns the name of the member that the lambda reads, for example "Foo" for () =&gt;
    /// obj.Foo. A body that is not a member access, such as a method call, makes the cast throw
    /// InvalidCastException.
    /// </summary>
    public string GetMemberName<T>(Expression<Func<T>> memberExpression)
    {
        MemberExpression expressionBody = (MemberExpression)memberExpression.Body;
        return expressionBody.Member.Name;
    }


}
