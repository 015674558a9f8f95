/*
 * Creates a shared MMDeviceManager the first time Instance is read, and stores a string Id that
 * can be read or replaced.
 */
using LorbeRel;

public class MMDeviceManager: IDeviceManager
{
    public static MMDeviceManager _instance;
    
    public static MMDeviceManager Instance
    {
        get
        {
            // Later reads skip creation and return the stored object.
            if (_instance == null)
            {
                _instance = new MMDeviceManager();
            }
            return _instance;
        }
    }

    public string Id {
        get {
            return _id;
        }
        set {
            _id = value;
        }
    }
    
    private string _id = "";
}
