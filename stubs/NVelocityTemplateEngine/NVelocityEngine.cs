// Stand-in for the NVelocityTemplateEngine library, which no registry serves: only the members that the
// library calls, rendering the part of Velocity that its templates use ($name, $a.b, ${a.b} and
// #foreach($x in $list) ... #end).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using NVelocityTemplateEngine.Interfaces;

namespace NVelocityTemplateEngine.Interfaces
{
    public interface INVelocityEngine
    {
        /***
         * Renders the named template of the engine's folder with the context
         */
        string Process(IDictionary context, string templateName);
    }
}

namespace NVelocityTemplateEngine
{
    public class NVelocityEngineFactory
    {
        public static INVelocityEngine CreateNVelocityFileEngine(string templateDirectory, bool cacheTemplates)
        {
            return new NVelocityFileEngine(templateDirectory, cacheTemplates);
        }
    }

    class NVelocityFileEngine : INVelocityEngine
    {
        /// <summary>
        /// Only #foreach and #end are recognized here; other Velocity directives such as #if, #else
        /// and #set are copied out as plain text, whereas Velocity evaluates them.
        /// </summary>
        private const string Directive = @"#(?:foreach\s*\(\s*\$(?<var>\w+)\s+in\s+\$(?<list>[A-Za-z]\w*(?:\.\w+)*)\s*\)|end\b)";

        /// <summary>
        /// A directive alone on its line takes the whole line with it, as in Velocity.
        /// </summary>
        private static readonly Regex directives = new Regex(@"^[ \t]*" + Directive + @"[ \t]*(?:\r?\n|$)|" + Directive, RegexOptions.Multiline);
        private static readonly Regex references = new Regex(@"\$\{(?<ref>[A-Za-z]\w*(?:\.\w+)*)\}|\$(?<ref>[A-Za-z]\w*(?:\.[A-Za-z]\w*)*)");

        private string templateDirectory;
        private bool cacheTemplates;
        private Dictionary<string, string> templates = new Dictionary<string, string>();

        public NVelocityFileEngine(string templateDirectory, bool cacheTemplates)
        {
            this.templateDirectory = templateDirectory;
            this.cacheTemplates = cacheTemplates;
        }

        public string Process(IDictionary context, string templateName)
        {
            string template;
            if (!templates.TryGetValue(templateName, out template))
            {
                template = File.ReadAllText(Path.Combine(templateDirectory, templateName));
                if (cacheTemplates)
                {
                    templates[templateName] = template;
                }
            }
            return Render(template, context);
        }

        private static string Render(string template, IDictionary context)
        {
            StringBuilder output = new StringBuilder();
            int position = 0;
            for (Match start = directives.Match(template); start.Success; start = directives.Match(template, position))
            {
                Match end = start;
                for (int depth = 0; end.Success && (depth += end.Groups["var"].Success ? 1 : -1) > 0; )
                {
                    end = end.NextMatch();
                }
                if (!start.Groups["var"].Success || !end.Success)
                {
                    throw new FormatException("#foreach and #end do not pair at " + start.Index);
                }
                output.Append(Substitute(template.Substring(position, start.Index - position), context));
                string body = template.Substring(start.Index + start.Length, end.Index - start.Index - start.Length);
                IEnumerable items = Resolve(start.Groups["list"].Value, context) as IEnumerable;
                if (items != null)
                {
                    foreach (object item in items)
                    {
                        Hashtable inner = new Hashtable(context);
                        inner[start.Groups["var"].Value] = item;
                        output.Append(Render(body, inner));
                    }
                }
                position = end.Index + end.Length;
            }
            return output.Append(Substitute(template.Substring(position), context)).ToString();
        }

        /// <summary>
        /// A reference with no value is written out as it stands.
        /// </summary>
        private static string Substitute(string text, IDictionary context)
        {
            return references.Replace(text, m => Convert.ToString(Resolve(m.Groups["ref"].Value, context) ?? m.Value));
        }

        /// <summary>
        /// This stub only looks up context keys and then public properties, ignoring case; Velocity
        /// also resolves $a.b through get methods and map keys, and supports method calls such as
        /// $a.b().
        /// </summary>
        private static object Resolve(string reference, IDictionary context)
        {
            string[] names = reference.Split('.');
            object value = context[names[0]];
            for (int i = 1; i < names.Length && value != null; i++)
            {
                PropertyInfo property = value.GetType().GetProperty(names[i], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                value = property != null ? property.GetValue(value, null) : null;
            }
            return value;
        }
    }
}
