// Stand-in for Antlr's StringTemplate 3 class that ImageTemplateElement calls. It hands the work on
// to the Antlr4.StringTemplate package, with '$' as the delimiters of an attribute.
namespace Antlr.StringTemplate
{
    public class StringTemplate
    {
        private readonly Antlr4.StringTemplate.Template m_Template;

        public StringTemplate(string template)
        {
            m_Template = new Antlr4.StringTemplate.Template(template, '$', '$');
        }

        public void SetAttribute(string name, object value)
        {
            m_Template.Add(name, value);
        }

        public override string ToString()
        {
            return m_Template.Render();
        }
    }
}
