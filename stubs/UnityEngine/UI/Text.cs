// Stand-in for UnityEngine.UI.Text: keeps the string it shows (nothing is drawn).
namespace UnityEngine.UI
{
    public partial class Text : MaskableGraphic
    {
        [TextArea(3, 10)] [SerializeField] protected string m_Text = string.Empty;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }
}
