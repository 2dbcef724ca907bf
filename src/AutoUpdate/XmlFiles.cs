/*
 * Wraps XmlDocument so that a file is loaded at construction and read through XPath helpers; each
 * helper uses the first node that matches the expression.
 */
using System;
using System.Xml;

namespace AutoUpdate
{
    /// <summary>
    /// Xml文件操作继承了XmlDocument成员
    /// </summary>
    public class XmlFiles : XmlDocument
    {
        private String _xmlFileName;

        public String XmlFileName
        {
            get { return _xmlFileName; }
            set { _xmlFileName = value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="xmlFile">xml对象</param>
        public XmlFiles(String xmlFile)
        {
            //这是文件名
            XmlFileName = xmlFile;
            // With no resolver, external references such as a DTD are not fetched while loading.
            XmlResolver = null;
            // A missing or malformed file makes the constructor throw.
            Load(xmlFile);
        }

        /// <summary>
        /// 查找节点
        /// </summary>
        /// <param name="xPath">指定顺序查找XPath表达式</param>
        /// <returns></returns>
        public XmlNode FindNode(string xPath)
        {
            return SelectSingleNode(xPath);
        }

        /// <summary>
        /// 获取节点InnerText值
        /// </summary>
        /// <param name="xPath">XPath表达式<</param>
        /// <returns></returns>
        public string GetNodeValue(string xPath)
        {
            XmlNode node = SelectSingleNode(xPath);
            // Throws NullReferenceException when nothing matches, unlike FindNode, which returns
            // null.
            return node.InnerText;
        }

        /// <summary>
        /// 查找节点
        /// </summary>
        /// <param name="xPath">指定遍历XPath表达式</param>
        /// <returns></returns>
        public XmlNodeList GetNodeList(string xPath)
        {
            // Returns only the direct children of the first match, and throws when nothing
            // matches.
            return SelectSingleNode(xPath).ChildNodes;
        }
    }
}
