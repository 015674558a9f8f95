using UnityEngine.Events;

using LorbeRel;

/// <summary>
/// Hands the messages of the current media's RabbitMQ queue (consumed by MagicMirrorManager) to
/// whoever set MessageTrigger, usually the running app. Messages arrive on the broker's thread.
/// </summary>
public class PulsarListener : IPulsarListener
{
    private static PulsarListener _instance;
    public static PulsarListener Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new PulsarListener();
            }
            return _instance;
        }
    }

    private UnityAction<string> _messageTrigger = delegate { };

    /// <summary>
    /// Never null: clearing it leaves a handler that ignores the message.
    /// </summary>
    public UnityAction<string> MessageTrigger
    {
        get { return _messageTrigger; }
        set { _messageTrigger = value ?? delegate { }; }
    }
}
