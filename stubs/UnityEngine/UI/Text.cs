// Stand-in for UnityEngine.UI.Text (Unity UI package): text and font size holder; null text reads back as "".
namespace UnityEngine.UI
{
    public partial class Text : MaskableGraphic
    {
        [TextArea(3, 10)] [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;

        public virtual string text { get => m_Text; set => m_Text = value ?? string.Empty; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
    }
}
