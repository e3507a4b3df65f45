/*
 * Runs an XPath query over a document and passes each matched node through extractors the caller
 * supplies. The results are built into a list in document order or into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace Evrano.Common.Extensions
{
  public static class IxPathNavigableExtensions
  {
    public static List<T> ParseToList<T>(this IXPathNavigable doc, string nodeXPath, Func<XPathNavigator, T> itemExtractor)
    {
      return doc.CreateNavigator().Select(nodeXPath).Cast<XPathNavigator>().Select(node => itemExtractor(node)).ToList();
    }

    public static Dictionary<TKey, TValue> ParseToDictionary<TKey, TValue>(this IXPathNavigable doc, string nodeXPath,
                                                                          Func<XPathNavigator, TValue> itemExtractor, Func<XPathNavigator, TKey> keyExtractor)
    {
      // ToDictionary throws if two nodes give the same key. Note that the key extractor is the
      // last parameter, after the value extractor.
      return doc.CreateNavigator().Select(nodeXPath).Cast<XPathNavigator>().ToDictionary(keyExtractor, itemExtractor);
    }
  }
}
