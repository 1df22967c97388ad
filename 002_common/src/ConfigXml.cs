/*
 * Turns a pair of XML settings files into a WinForms tree and back into XML that holds only the
 * values that differ from the defaults. Loading reads each file's root element and merges the
 * child names of the default and local trees level by level. Each element becomes a tree node, and
 * each value becomes a single leaf below it, with the local value taking precedence over the
 * default. Saving walks that tree against the default file again and writes an element only where
 * its value differs or where something inside it differs, returning null when nothing differs.
 * Leaves under an exact_name element are lower-cased on load, and an exact_name sibling is added
 * to any saved level that has a change.
 */
using System;
using System.Web;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;


namespace common
{
    public class ConfigXml
    {
        /// <summary>
        /// Compared case-insensitively when loading, but by exact equality or substring when
        /// saving.
        /// </summary>
        public const string c_exactName = "exact_name";

        /// <summary>
        /// Load from XML into memory tree data structure:
        /// </summary>
        public static XmlNode GetXmlRootNode(string fileName, bool throwException = true)
        {
            // Stays null when loading fails and throwException is false.
            XmlNode xmlNode = null;

            try
            {
                // The missing-file exception is thrown inside the try, so with throwException
                // false it is swallowed like any other load error and null is returned.
                if (!File.Exists(fileName))
                {
                    throw new Exception("Cannot find " + fileName + ".");
                }

                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities that the file refers to are not
                // fetched.
                doc.XmlResolver = null;
                doc.Load(fileName);

                // DocumentElement is the root element, past any declaration or comments that come
                // before it.
                xmlNode = doc.DocumentElement;
            }
            catch (Exception e)
            {
                if (throwException)
                {
                    throw e;
                }
            }

            return xmlNode;
        }


        /// <summary>
        /// Maps each child's trimmed name to its node. Repeated names throw ExceptionDuplicateNode,
        /// except the '#'-named text and comment nodes, where the first node is kept. When
        /// allXmlNodesSet is given, every name seen is added to it. A null or childless node gives
        /// an empty dictionary.
        /// </summary>
        public static Dictionary<string, XmlNode> CreateXmlNodeChildsDictionary(XmlNode xmlNode, HashSet<string> allXmlNodesSet = null)
        {
            Dictionary<string, XmlNode> hashNodes = new Dictionary<string, XmlNode>();

            if (xmlNode != null && xmlNode.HasChildNodes)
            {
                XmlNodeList nodeList = xmlNode.ChildNodes;
                
                string trimName;
                foreach (XmlNode xmlChildNode in nodeList)
                {
                    trimName = xmlChildNode.Name.Trim();

                    if (!hashNodes.ContainsKey(trimName))
                    {
                        hashNodes.Add(trimName, xmlChildNode);
                    }
                    else
                    {
                        // Names starting with '#', such as #text and #comment, can repeat among
                        // siblings, for example text split by a comment, so the first node is kept
                        // instead of throwing.
                        if (!trimName.StartsWith("#"))
                        {
                            throw new ExceptionDuplicateNode("Duplicate entry in xml file. node name: " + trimName);
                        }
                    }

                    // The same set can be passed to several calls, so it collects the union of
                    // their child names; a repeated '#' name is still recorded.
                    if (allXmlNodesSet != null && (!allXmlNodesSet.Contains(trimName)))
                    {
                        allXmlNodesSet.Add(trimName);
                    }
                }
            }

            return hashNodes;
        }


        /// <summary>
        /// Load from memory tree data structure into TreeView control:
        /// </summary>
        public static TreeNode LoadTreeNodeFromXmls(XmlNode localUserSettingsXmlNode, XmlNode defaultUserSettingsXmlNode)
        {
            // defaultUserSettingsXmlNode must not be null because its name labels the root; the
            // local node may be null.
            TreeNode treeParentNode = new TreeNode(defaultUserSettingsXmlNode.Name);
            treeParentNode.Name = treeParentNode.Text;
                        
            AddNodeToTreeView_recursive(localUserSettingsXmlNode, defaultUserSettingsXmlNode, treeParentNode);

            return treeParentNode;
        }

        /// <summary>
        /// recursion function that create tree of <strong>belrirel nodes</strong>:
        /// </summary>
        /// <param name="localUserSettingsXmlNode">if node not found, may be null</param>
        /// <param name="defaultUserSettingsXmlNode">return with no error if not found</param>
        /// <param name="inTreeNode">out parameter - tree of <strong>belrirel nodes</strong></param>
        private static void AddNodeToTreeView_recursive(XmlNode localUserSettingsXmlNode, XmlNode defaultUserSettingsXmlNode, TreeNode inTreeNode)
        {
            // Child names of both trees go into one set, default children first, so a setting
            // present in only one file still gets a tree node.
            HashSet<string> allXmlNodesSet = new HashSet<string>();
            Dictionary<string, XmlNode> defaultUserSettingsHashNodes = ConfigXml.CreateXmlNodeChildsDictionary(defaultUserSettingsXmlNode, allXmlNodesSet);
            Dictionary<string, XmlNode> localUserSettingsHashNodes = ConfigXml.CreateXmlNodeChildsDictionary(localUserSettingsXmlNode, allXmlNodesSet);
                        
            // An empty set means neither node has children, so this tree node becomes a leaf
            // holding a value.
            if (allXmlNodesSet.Count > 0)
            {
                XmlNode defaultUserSettingsNode;
                XmlNode localUserSettingsNode;
                TreeNode trGeneratedTreeNode;

                int generatedNodeIndex = 0;
                foreach (string xmlNodeName in allXmlNodesSet)
                {
                    defaultUserSettingsNode = null;
                    if (defaultUserSettingsHashNodes.ContainsKey(xmlNodeName))
                    {
                        defaultUserSettingsNode = defaultUserSettingsHashNodes[xmlNodeName];
                    }
                    
                    localUserSettingsNode = null;
                    if (localUserSettingsHashNodes.ContainsKey(xmlNodeName))
                    {
                        localUserSettingsNode = localUserSettingsHashNodes[xmlNodeName];
                    }

                    // Element text comes from utils.correctNameForNodeElement; saving looks up
                    // default children by that same corrected name.
                    trGeneratedTreeNode = new TreeNode(utils.correctNameForNodeElement(xmlNodeName));
                    trGeneratedTreeNode.Name = trGeneratedTreeNode.Text;
                    inTreeNode.Nodes.Add(trGeneratedTreeNode);
                    TreeNode treeNodeInNodesCollection = inTreeNode.Nodes[generatedNodeIndex++];

                    // Either argument may be null here, but not both, because the name came from
                    // at least one of the two dictionaries; the leaf branch depends on that.
                    AddNodeToTreeView_recursive(localUserSettingsNode, defaultUserSettingsNode, treeNodeInNodesCollection);
                }
            }
            else
            {
                // Leaf text is the node's OuterXml, with the local value preferred over the
                // default; for <b>v</b> the recursion reaches the #text node, whose OuterXml is v,
                // so the tree reads b with a single leaf v.
                if (localUserSettingsXmlNode != null)
                {
                    inTreeNode.Text = utils.translateXmlComplientTextToRegularText(localUserSettingsXmlNode.OuterXml.Trim());
                    inTreeNode.Tag = "defaultXml";
                }
                else
                {
                    inTreeNode.Text = utils.translateXmlComplientTextToRegularText(defaultUserSettingsXmlNode.OuterXml.Trim());
                    inTreeNode.Tag = "localXml";
                }
                // Values under an exact_name element, matched in any case, are lower-cased; for
                // example, <exact_name>Foo</exact_name> gives the leaf foo.
                if (inTreeNode.Parent.Name.ToLowerInvariant() == c_exactName.ToLowerInvariant())
                {
                    inTreeNode.Text = inTreeNode.Text.ToLowerInvariant();
                }
                // Name is kept equal to Text so the leaf can be found by key in its collection.
                inTreeNode.Name = inTreeNode.Text;
            }
        }

        
        /// <summary>
        /// Load from memory tree data structure vs default XML file, check what is changed and return it as XML text:
        /// </summary>
        public static string SaveNodesToXmlFile(TreeNodeCollection nodesCollection, string compareToDefaultUserSettingsXMLFile)
        {
            // A missing or unreadable default file yields null instead of an exception, which
            // leaves the dictionary empty, so every value in the tree is written as changed.
            XmlNode xmlRootNode = ConfigXml.GetXmlRootNode(compareToDefaultUserSettingsXMLFile, false);

            Dictionary<string, XmlNode> rootXmlNodesDictionary = new Dictionary<string, XmlNode>();

            if (xmlRootNode != null)
            {
                string correctedXmlName = utils.correctNameForNodeElement(xmlRootNode.Name);
                if (!rootXmlNodesDictionary.ContainsKey(correctedXmlName))
                {
                    rootXmlNodesDictionary.Add(correctedXmlName, xmlRootNode);
                }
            }

            // Top-level nodes are written at depth zero, with no indentation.
            return ConfigXml.SaveNodesToXmlFile_internal(nodesCollection, rootXmlNodesDictionary, 0);
        }

        /// <summary>
        /// Indexes the default node's children by their corrected name and compares the tree one
        /// level deeper; unlike CreateXmlNodeChildsDictionary, a repeated name keeps its first node
        /// without throwing.
        /// </summary>
        private static string SaveNodesToXmlFile_checkNode(TreeNodeCollection nodesCollection, XmlNode defaultUserSettingsXmlNode, uint numOfSpaces)
        {
            Dictionary<string, XmlNode> defaultUserSettingsHashNodes = new Dictionary<string, XmlNode>();

            if (defaultUserSettingsXmlNode != null && defaultUserSettingsXmlNode.HasChildNodes)
            {
                XmlNodeList nodeList = defaultUserSettingsXmlNode.ChildNodes;
                XmlNode xmlChildNode;
                string correctedXmlName;

                for (int i = 0; i <= nodeList.Count - 1; i++)
                {
                    xmlChildNode = defaultUserSettingsXmlNode.ChildNodes[i];
                    correctedXmlName = utils.correctNameForNodeElement(xmlChildNode.Name);
                    if (!defaultUserSettingsHashNodes.ContainsKey(correctedXmlName))
                    {
                        defaultUserSettingsHashNodes.Add(correctedXmlName, xmlChildNode);
                    }
                }
            }

            return SaveNodesToXmlFile_internal(nodesCollection, defaultUserSettingsHashNodes, numOfSpaces);
        }
        

        /// <summary>
        /// Writes the XML for one level's nodes that differ from the defaults, recursing into
        /// groups, and returns null when none differ so that the caller drops the enclosing
        /// element.
        /// </summary>
        private static string SaveNodesToXmlFile_internal(TreeNodeCollection nodesCollection, Dictionary<string, XmlNode> defaultUserSettingsHashNodes, uint numOfSpaces)
        {
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter textWriter = new XmlTextWriter(stringWriter);

            // Set once any element is written at this level; it drives both the exact_name
            // addition and the null result.
            bool wasChangeDetected = false;
            // Index of the exact_name sibling, or -1 when there is none.
            int exactNameIndex = -1;

            for (int i = 0; i < (nodesCollection.Count); i++)
            {
                TreeNode treeNodeChild = nodesCollection[i];

                XmlNode defaultUserSettingsXmlNodeChild = null;
                // No matching default leaves the child null, which is treated as changed.
                if (defaultUserSettingsHashNodes.ContainsKey(treeNodeChild.Text))
                {
                    defaultUserSettingsXmlNodeChild = defaultUserSettingsHashNodes[treeNodeChild.Text];
                }

                if ((treeNodeChild.Text == c_exactName))
                {
                    exactNameIndex = i;
                }
                
                TreeNodeCollection childsNodesCollection = treeNodeChild.Nodes;

                if ((1 < childsNodesCollection.Count) || ((1 == childsNodesCollection.Count) && (0 < childsNodesCollection[0].Nodes.Count)))  // "<" is for ignoring the 'exact_name' node which is a child node with Empty node underneath
                {
                    // The child level is indented one step deeper; a null result means nothing in
                    // the group changed, so the element is skipped entirely.
                    string insideTagStr = SaveNodesToXmlFile_checkNode(childsNodesCollection, defaultUserSettingsXmlNodeChild, numOfSpaces + 1);

                    if (insideTagStr != null)
                    {
                        addSpaces(numOfSpaces, textWriter);

                        textWriter.WriteStartElement(utils.translateNameToXmlComplientText(treeNodeChild.Text));
                        // Produces the start tag, a newline, the already-indented inner text, and
                        // then the closing tag at this level's indent, for example <a>, then an
                        // indented <b>x</b>, then </a>.
                        textWriter.WriteRaw("\n");
                        textWriter.WriteRaw(insideTagStr);
                        
                        addSpaces(numOfSpaces, textWriter);

                        textWriter.WriteEndElement();

                        textWriter.WriteRaw("\n");

                        wasChangeDetected = true;
                    }
                }
                else if (1 == childsNodesCollection.Count)
                {
                    TreeNode innerChild = childsNodesCollection[0];

                    // The value is written when there is no default for this element or when
                    // isEqualNames finds the tree value and the default text different.
                    if ((defaultUserSettingsXmlNodeChild == null) || (defaultUserSettingsXmlNodeChild.OuterXml == null) || (!isEqualNames(innerChild.Text, defaultUserSettingsXmlNodeChild.InnerText)))
                    {
                        string innerChildText = utils.translateNameToXmlComplientText(innerChild.Text);

                        // The value is lower-cased when the text of this element's parent tree
                        // node contains exact_name.
                        if (treeNodeChild.Parent.Text.Contains(c_exactName))
                        {
                            innerChildText = innerChildText.ToLowerInvariant();
                        }

                        addSpaces(numOfSpaces, textWriter);

                        textWriter.WriteStartElement(utils.translateNameToXmlComplientText(treeNodeChild.Text));
                        // Written raw, so the writer does not escape it; the text appears exactly
                        // as utils.translateNameToXmlComplientText returns it.
                        textWriter.WriteRaw(innerChildText);                        
                        textWriter.WriteEndElement();

                        textWriter.WriteRaw("\n");

                        wasChangeDetected = true;
                    }
                }
            }

            // If this level wrote a change but no exact_name yet, exact_name is appended after the
            // others with its current value, even when that value equals the default. The test is
            // a substring search over everything written at this level, nested groups included.
            if ((0 <= exactNameIndex))
            {
                if (wasChangeDetected && (!stringWriter.ToString().Contains(c_exactName)))
                {
                    TreeNode treeNodeChild = nodesCollection[exactNameIndex];
                    TreeNodeCollection childsNodesCollection = treeNodeChild.Nodes;
                    // Expects the exact_name node to hold a single value leaf, as loading builds
                    // it.
                    TreeNode innerChild = childsNodesCollection[0];
                    string innerChildText = utils.translateNameToXmlComplientText(innerChild.Text);

                    if (treeNodeChild.Parent.Text.Contains(c_exactName))
                    {
                        innerChildText = innerChildText.ToLowerInvariant();
                    }

                    addSpaces(numOfSpaces, textWriter);

                    textWriter.WriteStartElement(utils.translateNameToXmlComplientText(treeNodeChild.Text));
                    textWriter.WriteRaw(innerChildText);
                    textWriter.WriteEndElement();

                    textWriter.WriteRaw("\n");
                }
            }

            // Null, not an empty string, tells the caller this level has nothing to save.
            if (!wasChangeDetected)
            {
                return null;
            }

            return stringWriter.ToString();
        }


        /// <summary>
        /// Two spaces per depth level; for example, depth 2 writes four spaces.
        /// </summary>
        private static void addSpaces(uint numOfSpaces, XmlTextWriter textWriter)
        {
            for (int i = 0; i < numOfSpaces; i++)
            {
                textWriter.WriteRaw("  ");
            }
        }

        /// <summary>
        /// Trims and lower-cases both sides first, so ' Foo ' and 'foo' are equal and a change of
        /// letter case alone is not saved.
        /// </summary>
        private static bool isEqualNames(string treeName, string xmlName)
        {
            treeName = treeName.Trim().ToLowerInvariant();
            xmlName = xmlName.Trim().ToLowerInvariant();

            // Also counts as equal when the tree text matches the default text after passing
            // through utils.correctNameForNodeElement and then
            // utils.translateXmlComplientTextToRegularText.
            return (treeName.Equals(xmlName) || treeName.Equals(utils.translateXmlComplientTextToRegularText(utils.correctNameForNodeElement(xmlName))));
        }
    }


    /// <summary>
    /// Thrown by CreateXmlNodeChildsDictionary when two sibling elements share a name;
    /// LoadTreeNodeFromXmls does not catch it.
    /// </summary>
    public class ExceptionDuplicateNode : Exception
    {
        public ExceptionDuplicateNode(string msg) : base(msg)
        {
        }
    }
}
