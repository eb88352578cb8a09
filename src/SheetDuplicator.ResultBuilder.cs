using System.Collections.Generic;

internal sealed partial class SheetDuplicator
{
    private sealed partial class ResultBuilder
    {
        /// <summary>Adds elements to the result; null adds nothing.</summary>
        public void Add(List<Revit.Elements.Element> newElements)
        {
            if (elements == null) elements = new List<Revit.Elements.Element>();
            if (newElements != null) elements.AddRange(newElements);
        }

        /// <summary>Adds messages to the report; null adds nothing.</summary>
        public void Add(List<string> newMessages)
        {
            if (messages == null) messages = new List<string>();
            if (newMessages != null) messages.AddRange(newMessages);
        }

        /// <summary>The keys of Sheet.Duplicate's MultiReturn.</summary>
        public Dictionary<string, object> ToDict()
        {
            return new Dictionary<string, object>
            {
                { "report", messages },
                { "Sheet", elements },
            };
        }
    }
}
