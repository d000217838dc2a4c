// Stand-in for UnityEngine.UI.Text (Unity UI package): text holder; null text reads back as "".
namespace UnityEngine.UI
{
    public partial class Text : MaskableGraphic
    {
        [TextArea(3, 10)] [SerializeField] protected string m_Text = string.Empty;

        public virtual string text { get => m_Text; set => m_Text = value ?? string.Empty; }
    }
}
