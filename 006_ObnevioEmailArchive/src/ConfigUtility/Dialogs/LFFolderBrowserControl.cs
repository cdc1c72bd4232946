/*
 * Shows a folder tree for one or several repositories that loads lazily: every folder node starts
 * with one child tagged Zombie. Expanding or selecting a node that has only that placeholder
 * raises ItemsRequired with the node's path and entry id. The host then pushes children back
 * through UpdateSubFolders or AddSubFolders, which find the node again by matching the path one
 * segment at a time. Selecting a node that is already loaded raises FolderSelected instead. The
 * flags interSelectFlag and dontRequireItemFlag are set around programmatic selection and
 * clearing, so those changes do not raise these events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using Obnevio.EmailArchive.ConfigUtility.LocalResources;
using Obnevio.EmailArchive.ConfigUtility.Utils;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs
{
    public partial class LFFolderBrowserControl : UserControl
    {
        /// <summary>
        /// Icons are loaded at this size, and FolderBrowserControl_Load sets the ImageList's
        /// ImageSize to it.
        /// </summary>
        private static readonly Size ICON_SIZE = new Size(16, 16);
        /// <summary>
        /// Used both between path segments and after each one; the matchers expect every name, the
        /// last included, to be followed by it.
        /// </summary>
        private static readonly char LfPathSeparator = '\\';
        /// <summary>
        /// Sentinel stored in the Tag of placeholder child nodes. The checks compare against it by
        /// reference, so only this exact object marks a node as not yet loaded.
        /// </summary>
        private static readonly Object Zombie = new Object();
        /// <summary>
        /// Base keys in the tree's ImageList; derived keys are built by appending the suffixes
        /// below to these.
        /// </summary>
        private const string ImageLFKey = "LF";
        private const string ImageRepoKey = "Repo";
        private const string ImageWARepoKey = "WARepo";
        private const string ImageFolderKey = "Folder";
        private const string ImageRecordFolderKey = "RecordFolder";
        private const string ImageRecordSeriesKey = "RecordSeries";
        /// <summary>
        /// GetImageKey appends suffixes in the order Selected, Mask, Shortcut, and the keys
        /// registered at load depend on that order.
        /// </summary>
        private const string ImageSelectedSuffix = "Open";
        private const string ImageMaskSuffix = "Mask";
        private const string ImageShortcutSuffix = "Shortcut";

        /// <summary>
        /// Bit flags, combined with |, that choose which suffixes GetImageKey appends.
        /// </summary>
        [Flags]
        private enum ImageProperty
        {
            None = 0,
            Selected = 1,
            Mask = 2,
            Shortcut = 4
        }

        /// <summary>
        /// While false, UpdateSubFolders leaves out shortcut entries.
        /// </summary>
        private bool showShortCut = false;
        /// <summary>
        /// True only while the public SelectFolder runs. It stops BeforeSelect from raising
        /// FolderSelected for each ancestor selected on the way down.
        /// </summary>
        private bool interSelectFlag;
        /// <summary>
        /// While true, BeforeSelect returns at once. Selection changes caused by clearing nodes or
        /// by Focus then raise neither ItemsRequired nor FolderSelected.
        /// </summary>
        private bool dontRequireItemFlag;
        /// <summary>
        /// Cache behind the Root property.
        /// </summary>
        private TreeNode root;
        /// <summary>
        /// Set by the public SelectFolder only when FolderSelected has a subscriber: true when the
        /// target node was found.
        /// </summary>
        private bool nodeExisted;

        #region events
        public event EventHandler<FolderBrowserEventArgs> FolderSelected;
        public event EventHandler<FolderBrowserEventArgs> ItemsRequired;
        public event EventHandler<FolderBrowserEventArgs> SelectionChanged;
        #endregion

        #region properties
        /// <summary>
        /// True when the host has set RootRepository. The top node is then that repository itself;
        /// otherwise it is a placeholder whose children are the repositories.
        /// </summary>
        private bool SingleRepoMode
        {
            get
            {
                return this.RootRepository != null;
            }
        }

        /// <summary>
        /// Finds the top node by walking up from the first visible node. The result is cached once
        /// it is non-null; while the tree is empty it stays null and the lookup is tried again on
        /// the next read.
        /// </summary>
        private TreeNode Root
        {
            get
            {
                if (this.root == null)
                {
                    this.root = this.GetParentNode(this.repoTreeView.TopNode);
                }
                return this.root;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool NodeExisted
        {
            get
            {
                return nodeExisted;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool ShowShortCut
        {
            get { return this.showShortCut; }
            set { this.showShortCut = value; }
        }

        /// <summary>
        /// Set before the control loads to switch to single-repository mode. Its Repository value
        /// becomes the root node's text.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ObnevioPath RootRepository { get; set; }

        /// <summary>
        /// The path of the selected node as built by GetLFPath, or null when nothing is selected.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ObnevioPath SelectedFolder
        {
            get
            {
                if (this.repoTreeView.SelectedNode != null)
                {
                    return this.GetLFPath(this.repoTreeView.SelectedNode);
                }

                return null;
            }
        }

        /// <summary>
        /// Also null when the selected node is the root or a placeholder, because their Tag is not
        /// an entry item.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ObnevioEntryItem SelectedEntryItem
        {
            get
            {
                if (this.repoTreeView.SelectedNode != null)
                {
                    return this.repoTreeView.SelectedNode.Tag as ObnevioEntryItem;
                }

                return null;
            }
        }
        #endregion

        public LFFolderBrowserControl()
        {
            this.InitializeComponent();
            // Keeps the selected node highlighted while focus is elsewhere.
            this.repoTreeView.HideSelection = false;
        }

        #region image functions
        /// <summary>
        /// True only when every bit of p2 is also set in p1.
        /// </summary>
        private static bool HasProperty(ImageProperty p1, ImageProperty p2)
        {
            return (p1 & p2) == p2;
        }

        /// <summary>
        /// Repository nodes are those whose ImageKey is one of the two repository keys. Path
        /// building and path matching use this to know where a repository begins.
        /// </summary>
        private static bool IsRepoKey(string imagekey)
        {
            return imagekey == ImageWARepoKey || imagekey == ImageRepoKey;
        }

        /// <summary>
        /// Example: ("Folder", Selected | Mask) gives "FolderOpenMask", the key registered for the
        /// open, masked folder icon.
        /// </summary>
        private static string GetImageKey(string baseKey, ImageProperty imgProp)
        {
            StringBuilder sb = new StringBuilder(baseKey);

            if (HasProperty(imgProp, ImageProperty.Selected))
            {
                sb.Append(ImageSelectedSuffix);
            }

            if (HasProperty(imgProp, ImageProperty.Mask))
            {
                sb.Append(ImageMaskSuffix);
            }

            if (HasProperty(imgProp, ImageProperty.Shortcut))
            {
                sb.Append(ImageShortcutSuffix);
            }

            return sb.ToString();
        }
        #endregion

        /// <summary>
        /// Returns the topmost ancestor of node, node itself when it has no parent, or null when
        /// node is null.
        /// </summary>
        private TreeNode GetParentNode(TreeNode node)
        {
            if (node == null)
            {
                return null;
            }

            if (node.Parent == null)
            {
                return node;
            }

            return GetParentNode(node.Parent);
        }

        /// <summary>
        /// In single-repository mode the search starts at the root. Otherwise it starts at each
        /// repository child of the placeholder root, and the first match wins.
        /// </summary>
        private TreeNode FindNode(ObnevioPath lfPath)
        {
            string targetPath = lfPath.FullPath;

            // normalize target path
            if (!targetPath.EndsWith(new string(LfPathSeparator, 1)))
            {
                // The matcher requires a separator after each name, so without this the last
                // segment would never match.
                targetPath += LfPathSeparator;
            }

            if (this.SingleRepoMode)
            {
                return this.FindNode(targetPath, Root);
            }
            else
            {
                if (Root != null)
                {
                    // multi repo mode
                    foreach (TreeNode childNode in Root.Nodes)
                    {
                        TreeNode foundInChild = this.FindNode(targetPath, childNode);
                        if (foundInChild != null)
                        {
                            return foundInChild;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Matches this node's name as the leading segment of lfPath, ignoring case, and then tries
        /// the children with the rest. Example: "\Repo1\A\B\" at repository node Repo1 trims to
        /// "Repo1\A\B\", and dropping "Repo1\" leaves "A\B\". Child A leaves "B\", child B leaves
        /// an empty string, and B is returned.
        /// </summary>
        private TreeNode FindNode(string lfPath, TreeNode node)
        {
            if (node == null || lfPath == null)
            {
                return null;
            }

            // Leading separators are dropped at every level, so a remainder matches the same with
            // or without one.
            string pathTmp = lfPath.TrimStart(LfPathSeparator);
            if (string.IsNullOrEmpty(pathTmp))
            {
                return null;
            }

            string repoPrefix = null;
            // A repository node is matched by its entry's RepoName, which can differ from the Text
            // shown after UpdateSubFolders relabels it.
            if (IsRepoKey(node.ImageKey))
            {
                ObnevioEntryItem lfItem = node.Tag as ObnevioEntryItem;
                if (lfItem != null)
                {
                    repoPrefix = lfItem.RepoName;
                }
            }

            // Every other node, and a repository node without an entry such as the
            // single-repository root, is matched by its Text.
            if (string.IsNullOrEmpty(repoPrefix))
            {
                repoPrefix = node.Text;
            }

            string prefixPath = repoPrefix + LfPathSeparator;
            if (!pathTmp.StartsWith(prefixPath, StringComparison.InvariantCultureIgnoreCase))
            {
                return null;
            }

            string trimedPath = pathTmp.Substring(prefixPath.Length);
            if (string.IsNullOrEmpty(trimedPath))
            {
                return node;
            }

            // Children are tried in order, and the first child whose subtree matches wins.
            foreach (TreeNode child in node.Nodes)
            {
                TreeNode foundInChild = FindNode(trimedPath, child);
                if (foundInChild != null)
                {
                    return foundInChild;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same matching as FindNode but selects each matching node on the way down. Each
        /// ancestor of the target is selected in turn, and one that is not yet loaded raises
        /// ItemsRequired through BeforeSelect.
        /// </summary>
        private void SelectFolder(string lfPath, TreeNode node)
        {
            if (node == null || lfPath == null)
            {
                return;
            }

            string pathTmp = lfPath.TrimStart(LfPathSeparator);
            if (string.IsNullOrEmpty(pathTmp))
            {
                return;
            }

            string repoPrefix = null;
            if (IsRepoKey(node.ImageKey))
            {
                ObnevioEntryItem lfItem = node.Tag as ObnevioEntryItem;
                if (lfItem != null)
                {
                    repoPrefix = lfItem.RepoName;
                }
            }

            if (string.IsNullOrEmpty(repoPrefix))
            {
                repoPrefix = node.Text;
            }

            string prefixPath = repoPrefix + LfPathSeparator;
            if (!pathTmp.StartsWith(prefixPath, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            // A node that is already selected is expanded instead of assigned again; expanding can
            // load its children through BeforeExpand.
            if (!object.ReferenceEquals(this.repoTreeView.SelectedNode, node))
            {
                this.repoTreeView.SelectedNode = node;
            }
            else
            {
                node.Expand();
            }

            string trimedPath = pathTmp.Substring(prefixPath.Length);
            // The end of the path has been reached, so the target is expanded to show its
            // children.
            if (string.IsNullOrEmpty(trimedPath))
            {
                node.Expand();
                return;
            }

            // Only the children present at this moment are visited. Those whose name does not
            // match the next segment stop at the prefix check.
            foreach (TreeNode child in node.Nodes)
            {
                this.SelectFolder(trimedPath, child);
            }
        }

        /// <summary>
        /// Builds the path by walking up from node and prepending each name and a separator.
        /// Example: for repository R, then A, then B, the builder goes "\", "\B\", "\A\B\", and
        /// returns repository R with path "\A\B\". Selecting R itself gives path "\".
        /// </summary>
        private ObnevioPath GetLFPath(TreeNode node)
        {
            if (node == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            sb.Insert(0, LfPathSeparator);

            for (TreeNode rover = node; rover != null; rover = rover.Parent)
            {
                // Stops at the first repository node. Its RepoName, or its Text when it has no
                // entry, becomes the repository and is left out of the path.
                if (IsRepoKey(rover.ImageKey))
                {
                    ObnevioEntryItem lfItem = rover.Tag as ObnevioEntryItem;
                    if (lfItem != null)
                    {
                        return new ObnevioPath(lfItem.RepoName, sb.ToString());
                    }
                    else
                    {
                        return new ObnevioPath(rover.Text, sb.ToString());
                    }
                }

                sb.Insert(0, rover.Text);
                sb.Insert(0, LfPathSeparator);
            }

            // With no repository ancestor, as for the placeholder root in multi-repository mode,
            // the repository is null and the path holds every name up to the top.
            return new ObnevioPath(null, sb.ToString());
        }

        /// <summary>
        /// Repositories get the fixed repository keys. Other entries take a base key by type, plus
        /// Open and Mask suffixes, then a Shortcut suffix and the template colour. Example: a
        /// shortcut folder that is not selected and has no colour gets key "Folder", then
        /// "FolderShortcut". The image for a new key is made on first use.
        /// </summary>
        private string GetImageKeyFromEntry(ObnevioEntryItem entry, bool selected)
        {
            if (entry.IsRoot)
            {
                return entry.IsWeb ? ImageWARepoKey : ImageRepoKey;
            }

            string baseKey = null;
            if (entry.IsRecordSeries) { baseKey = ImageRecordSeriesKey; }
            else if (entry.IsRecordFolder) { baseKey = ImageRecordFolderKey; }
            else { baseKey = ImageFolderKey; }

            // A nonzero TemplateColor marks the entry as coloured; zero means no mask.
            bool hasMask = entry.TemplateColor != 0;
            ImageProperty imgProp = selected ? ImageProperty.Selected : ImageProperty.None;

            if (hasMask) { imgProp |= ImageProperty.Mask; }
            string key = GetImageKey(baseKey, imgProp);

            // For shortcuts the flags are replaced, not combined, so the second GetImageKey call
            // appends only the Shortcut suffix to key.
            if (entry.IsShortcut) { imgProp = ImageProperty.Shortcut; }
            string subNewImageKey = GetImageKey(key, imgProp);

            // The colour number, in decimal, becomes part of the key, so each distinct colour gets
            // its own cached image.
            if (hasMask)
            {
                // get TemplateColor and make new image key
                string color = Convert.ToString(entry.TemplateColor);
                subNewImageKey += color;
            }

            ImageList imgList = this.repoTreeView.ImageList;
            // Derived images are generated once per key and reused from the ImageList afterwards.
            if (!imgList.Images.ContainsKey(subNewImageKey))
            {
                // Starts from the image stored under key, such as one of the Open or Mask icons
                // registered at load.
                Image subNewImage = imgList.Images[key];

                if (hasMask)
                {
                    // get real color and create the color image
                    Color colorful = System.Drawing.ColorTranslator.FromWin32(entry.TemplateColor);
                    subNewImage = IconsUtil.DrawIconColor(subNewImage, colorful);
                }

                if (entry.IsShortcut)
                {
                    // overlay image using shortcut icon
                    subNewImage = IconsUtil.GetOverlayIcon(subNewImage, IconsUtil.GetRawImage("pack://application:,,,/Icon/Shortcut.bmp"), false).ToBitmap();
                }

                imgList.Images.Add(subNewImageKey, subNewImage);
            }

            return subNewImageKey;

        }

        /// <summary>
        /// Must run before nodes are pushed in, because it creates the ImageList that
        /// GetImageKeyFromEntry reads and the single root node that Root finds.
        /// </summary>
        private void FolderBrowserControl_Load(object sender, EventArgs e)
        {
            ImageList iList = new ImageList();
            // 32-bit depth keeps the icons' alpha channel.
            iList.ColorDepth = ColorDepth.Depth32Bit;
            iList.ImageSize = ICON_SIZE;

            // intial all images
            Icon LFIcon = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/Icon/LF.ico"), ICON_SIZE);
            Icon repoIcon = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/Icon/Repository.ico"), ICON_SIZE);
            Icon waRepoIcon = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/Icon/WARepository.ico"), ICON_SIZE);
            Icon folderIcon = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/Icon/Folder.ico"), ICON_SIZE);
            Icon folderMaskIcon = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/Icon/FolderMask.ico"), ICON_SIZE);
            Icon folderOpenIcon = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/Icon/OpenFolder.ico"), ICON_SIZE);
            Icon folderOpenMaskIcon = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/Icon/OpenFolderMask.ico"), ICON_SIZE);
            Icon recordFolderIcon = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/Icon/RecordFolder.ico"), ICON_SIZE);
            Icon recordFolderMaskIcon = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/Icon/RecordFolderMask.ico"), ICON_SIZE);
            Icon recordFolderOpenIcon = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/Icon/RecordFolderOpen.ico"), ICON_SIZE);
            Icon recordFolderOpenMaskIcon = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/Icon/RecordFolderOpenMask.ico"), ICON_SIZE);
            Icon recordSeriesIcon = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/Icon/RecordSeries.ico"), ICON_SIZE);
            Icon recordSeriesMaskIcon = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/Icon/RecordSeriesMask.ico"), ICON_SIZE);
            Icon recordSeriesOpenIcon = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/Icon/RecordSeriesOpen.ico"), ICON_SIZE);
            Icon recordSeriesOpenMaskIcon = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/Icon/RecordSeriesOpenMask.ico"), ICON_SIZE);

            // add images in ImageList
            iList.Images.Add(ImageLFKey, LFIcon);
            iList.Images.Add(ImageRepoKey, repoIcon);
            iList.Images.Add(ImageWARepoKey, waRepoIcon);
            iList.Images.Add(ImageFolderKey, folderIcon);
            // These keys are built with GetImageKey, so they match the keys that
            // GetImageKeyFromEntry asks for.
            iList.Images.Add(GetImageKey(ImageFolderKey, ImageProperty.Mask), folderMaskIcon);
            iList.Images.Add(GetImageKey(ImageFolderKey, ImageProperty.Selected), folderOpenIcon);
            iList.Images.Add(GetImageKey(ImageFolderKey, ImageProperty.Selected | ImageProperty.Mask), folderOpenMaskIcon);
            iList.Images.Add(ImageRecordFolderKey, recordFolderIcon);
            iList.Images.Add(GetImageKey(ImageRecordFolderKey, ImageProperty.Mask), recordFolderMaskIcon);
            iList.Images.Add(GetImageKey(ImageRecordFolderKey, ImageProperty.Selected), recordFolderOpenIcon);
            iList.Images.Add(GetImageKey(ImageRecordFolderKey, ImageProperty.Selected | ImageProperty.Mask), recordFolderOpenMaskIcon);
            iList.Images.Add(ImageRecordSeriesKey, recordSeriesIcon);
            iList.Images.Add(GetImageKey(ImageRecordSeriesKey, ImageProperty.Mask), recordSeriesMaskIcon);
            iList.Images.Add(GetImageKey(ImageRecordSeriesKey, ImageProperty.Selected), recordSeriesOpenIcon);
            iList.Images.Add(GetImageKey(ImageRecordSeriesKey, ImageProperty.Selected | ImageProperty.Mask), recordSeriesOpenMaskIcon);

            // set ImageList
            this.repoTreeView.ImageList = iList;

            this.repoTreeView.Nodes.Clear();
            TreeNode root = new TreeNode();
            if (SingleRepoMode)
            {
                root.Text = RootRepository.Repository;
                root.ImageKey = ImageRepoKey;
                root.SelectedImageKey = ImageRepoKey;
            }
            else
            {
                // In multi-repository mode the root is a labelled placeholder with no Tag, so
                // expanding it raises no ItemsRequired. Its children arrive through
                // UpdateSubFolders or AddSubFolders called with a null path.
                root.Text = Resources.DialogLogin_Label_Load_Repository;
                root.ImageKey = ImageLFKey;
                root.SelectedImageKey = ImageLFKey;
            }
            this.repoTreeView.Nodes.Add(root);
            // Sibling nodes are then kept ordered by text through FolderBrowserComparer.
            this.repoTreeView.TreeViewNodeSorter = new FolderBrowserComparer();
        }

        private void repoTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // A node counts as loaded when it has more than one child, or one child that is not
            // the placeholder; such nodes expand without asking again.
            if (e.Node.Nodes.Count > 1 || (e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag != Zombie))
            {
                return;
            }

            try
            {
                if (this.ItemsRequired != null)
                {
                    // Only nodes whose Tag is an entry raise ItemsRequired, so root nodes never
                    // do.
                    ObnevioEntryItem lfItem = e.Node.Tag as ObnevioEntryItem;
                    if (lfItem != null)
                    {
                        ObnevioPath lfPath = this.GetLFPath(e.Node);
                        FolderBrowserEventArgs fbArgs = new FolderBrowserEventArgs
                        {
                            EntryPath = lfPath.Path,
                            ConnectorID = lfPath.Repository,
                            EntryId = lfItem.Id,
                            Action = e.Action
                        };

                        this.ItemsRequired(this, fbArgs);
                    }
                }
            }
            catch (Exception)
            {
                // An exception from a handler cancels the expansion. The node stays collapsed with
                // its placeholder, so a later expand tries again.
                e.Cancel = true;
            }
        }

        private void repoTreeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            try
            {
                if (e.Node == null)
                {
                    return;
                }

                if (this.dontRequireItemFlag)
                {
                    return;
                }

                ObnevioEntryItem lfItem = e.Node.Tag as ObnevioEntryItem;
                ObnevioPath lfPath = this.GetLFPath(e.Node);


                FolderBrowserEventArgs fbArgs = new FolderBrowserEventArgs
                {
                    EntryPath = lfPath.Path,
                    ConnectorID = lfPath.Repository,
                    EntryId = lfItem == null ? -1 : lfItem.Id,
                    Action = e.Action
                };

                // Loaded nodes report FolderSelected, except during the public SelectFolder, which
                // raises it once for the target only.
                if (e.Node.Nodes.Count > 1 || (e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag != Zombie))
                {
                    if (!this.interSelectFlag && this.FolderSelected != null)
                    {
                        this.FolderSelected(this, fbArgs);
                    }

                    return;
                }

                // Nodes that still hold only the placeholder ask for their children instead.
                if (this.ItemsRequired != null)
                {
                    this.ItemsRequired(this, fbArgs);
                }
            }
            catch (Exception)
            {
            }
        }

        private void repoTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (this.SelectionChanged!=null)
            {
                // The event arguments are empty; subscribers read SelectedFolder or
                // SelectedEntryItem.
                this.SelectionChanged(this, new FolderBrowserEventArgs ());
            }
        }

        /// <summary>
        /// Fills a node with folder-like entries. With a path, the node's children are replaced.
        /// With a null path, the root keeps its children and entries whose Name is already shown
        /// are skipped. Shortcuts appear only when ShowShortCut is true, and each new child gets a
        /// placeholder.
        /// </summary>
        public void UpdateSubFolders(ObnevioPath lfPath, IEnumerable<ObnevioEntryItem> subfolders, TreeViewAction action)
        {
            // Restores the label of the multi-repository placeholder root; the single-repository
            // root uses the repository key and is left alone.
            if (Root != null && Root.ImageKey == ImageLFKey)
            {
                this.Root.Text = Resources.DialogLogin_Label_Load_Repository;
            }

            TreeNode treeNode = lfPath != null ? this.FindNode(lfPath) : Root;
            if (treeNode == null)
            {
                return;
            }

            // Set around the clearing, so selection changes caused by removing nodes raise no
            // requests from BeforeSelect.
            this.dontRequireItemFlag = true;
            bool clearBeforeInsert = false;
            if (lfPath != null)
            {
                // clear subnodes not zombie node
                treeNode.Nodes.Clear();
            }
            else
            {
                // try to avoid duplicate subnodes
                clearBeforeInsert = true;
            }
            this.dontRequireItemFlag = false;

            // insert subfolder in current node
            foreach (ObnevioEntryItem childEntry in subfolders)
            {
                // Support Folder/RecordSeries/RecordFolder
                if (childEntry.IsFolder || childEntry.IsRecordFolder || childEntry.IsRecordSeries || childEntry.IsRoot)
                {
                    // hide shortcut for save as or archive
                    if (this.ShowShortCut || !childEntry.IsShortcut)
                    {
                        if (clearBeforeInsert)
                        {
                            // check duplicate
                            bool isExisted = false;
                            foreach (TreeNode existedNode in treeNode.Nodes)
                            {
                                // change text for repo when use different repo name
                                if (childEntry.IsRoot && object.ReferenceEquals(treeNode, this.Root) && existedNode.Text == childEntry.RepoName)
                                {
                                    if (string.Compare(childEntry.Name, childEntry.RepoName) != 0)
                                    {
                                        existedNode.Text = childEntry.Name;
                                    }
                                }
                                if (existedNode.Text == childEntry.Name)
                                {
                                    isExisted = true;
                                    break;
                                }
                            }

                            if (isExisted)
                            {
                                continue;
                            }
                        }

                        // Each new node keeps its entry in Tag for path and id lookups, and gets
                        // one placeholder child so it shows an expand glyph and loads on demand.
                        TreeNode childTreeNode = new TreeNode(childEntry.Name);
                        childTreeNode.ImageKey = GetImageKeyFromEntry(childEntry, false);
                        childTreeNode.SelectedImageKey = GetImageKeyFromEntry(childEntry, true);
                        childTreeNode.Tag = childEntry;

                        // supose folder node always has sub items
                        childTreeNode.Nodes.Add(new TreeNode { ImageKey = ImageFolderKey, SelectedImageKey = ImageFolderKey, Tag = LFFolderBrowserControl.Zombie });
                        treeNode.Nodes.Add(childTreeNode);
                    }
                }
            }

            if (!treeNode.IsExpanded)
            {
                // Only mouse and expand actions open the node; other actions leave it as it was.
                if (action == TreeViewAction.ByMouse || action == TreeViewAction.Expand)
                {
                    treeNode.Expand();
                }
            }
        }

        /// <summary>
        /// Unlike UpdateSubFolders, this appends without clearing or checking for duplicates. It
        /// skips shortcuts whatever ShowShortCut says, and it always expands the target.
        /// </summary>
        public void AddSubFolders(ObnevioPath lfPath, IEnumerable<ObnevioEntryItem> subfolders)
        {
            if (Root != null && Root.ImageKey == ImageLFKey)
            {
                this.Root.Text = Resources.DialogLogin_Label_Load_Repository;
            }

            TreeNode treeNode = lfPath != null ? this.FindNode(lfPath) : Root;
            if (treeNode == null)
            {
                return;
            }

            // insert subfolder in current node
            foreach (ObnevioEntryItem childEntry in subfolders)
            {
                // ignore shorcut item, because move or create shortcut
                if (childEntry.IsShortcut)
                {
                    continue;
                }

                // Support Folder/RecordSeries/RecordFolder
                if (childEntry.IsFolder || childEntry.IsRecordFolder || childEntry.IsRecordSeries || childEntry.IsRoot)
                {
                    TreeNode childTreeNode = new TreeNode(childEntry.Name);
                    childTreeNode.ImageKey = GetImageKeyFromEntry(childEntry, false);
                    childTreeNode.SelectedImageKey = GetImageKeyFromEntry(childEntry, true);
                    childTreeNode.Tag = childEntry;

                    // supose folder node always has sub items
                    childTreeNode.Nodes.Add(new TreeNode { ImageKey = ImageFolderKey, SelectedImageKey = ImageFolderKey, Tag = LFFolderBrowserControl.Zombie });
                    treeNode.Nodes.Add(childTreeNode);
                }
            }

            if (!treeNode.IsExpanded)
            {
                treeNode.Expand();
            }
        }

        /// <summary>
        /// Selects the node for lfPath by selecting each ancestor from the top. If the target is
        /// then found and FolderSelected has subscribers, it raises FolderSelected once for the
        /// target, scrolls it into view and sets NodeExisted.
        /// </summary>
        public void SelectFolder(ObnevioPath lfPath)
        {
            try
            {
                // The finally block clears this flag even if a handler throws.
                this.interSelectFlag = true;
                if (lfPath != null)
                {
                    string pathTmp = lfPath.FullPath;

                    // normalize target path
                    if (!pathTmp.EndsWith(new string(LfPathSeparator, 1)))
                    {
                        pathTmp += LfPathSeparator;
                    }

                    if (this.SingleRepoMode)
                    {
                        SelectFolder(pathTmp, this.Root);
                    }
                    else
                    {
                        if (this.Root != null)
                        {
                            // multi repo mode
                            foreach (TreeNode childNode in this.Root.Nodes)
                            {
                                // Every repository child is tried, but only the one whose name
                                // matches goes past the prefix check.
                                this.SelectFolder(pathTmp, childNode);
                            }
                        }
                    }
                }

                // it needs get entry item
                if (this.FolderSelected != null)
                {
                    // Reset only when FolderSelected has subscribers; otherwise NodeExisted keeps
                    // its earlier value.
                    this.nodeExisted = false;
                    TreeNode newNode = lfPath != null ? this.FindNode(lfPath) : null;
                    if (newNode != null)
                    {
                        ObnevioEntryItem lfItem = newNode.Tag as ObnevioEntryItem;

                        if (lfItem != null)
                        {
                            FolderBrowserEventArgs fbArgs = new FolderBrowserEventArgs
                            {
                                ConnectorID = lfPath.Repository,
                                EntryPath = lfPath.Path,
                                EntryId = lfItem.Id
                            };

                            // Raised only when the found node carries an entry; a root node is
                            // still made visible without the event.
                            this.FolderSelected(this, fbArgs);
                        }
                        // EnsureVisible expands collapsed ancestors and scrolls the tree so the
                        // node is shown.
                        newNode.EnsureVisible();
                        nodeExisted = true;
                    }
                }
            }
            finally
            {
                this.interSelectFlag = false;
            }
        }

        /// <summary>
        /// Puts the node back into its unloaded state: one placeholder child and collapsed, so the
        /// next expand raises ItemsRequired again.
        /// </summary>
        public void ResetFolders(ObnevioPath lfPath)
        {
            this.dontRequireItemFlag = true;
            TreeNode target = this.FindNode(lfPath);
            if (target != null)
            {
                target.Nodes.Clear();
                // supose folder node always has sub items
                target.Nodes.Add(new TreeNode { ImageKey = ImageFolderKey, SelectedImageKey = ImageFolderKey, Tag = LFFolderBrowserControl.Zombie });
                target.Collapse();
            }
            this.dontRequireItemFlag = false;
        }

        /// <summary>
        /// Removes the node for lfPath. A node without a parent is left in place.
        /// </summary>
        public void RemoveFolders(ObnevioPath lfPath)
        {
            TreeNode target = this.FindNode(lfPath);
            if (target != null)
            {
                TreeNode parentNode = target.Parent;
                if (parentNode != null)
                {
                    // supose folder node always has sub items
                    // make sure every folder has sub item
                    if (parentNode.Nodes.Count == 1 && !IsRepoKey(target.ImageKey))
                    {
                        parentNode.Nodes.Add(new TreeNode { ImageKey = ImageFolderKey, SelectedImageKey = ImageFolderKey, Tag = LFFolderBrowserControl.Zombie });
                    }

                    // select parent before remove node
                    this.repoTreeView.SelectedNode = parentNode;
                    target.Remove();
                }
            }
        }

        /// <summary>
        /// Selects the node without raising ItemsRequired or FolderSelected, then gives the tree
        /// keyboard focus.
        /// </summary>
        public void Focus(ObnevioPath lfPath)
        {
            try
            {
                this.dontRequireItemFlag = true;
                TreeNode target = this.FindNode(lfPath);
                if (target != null)
                {
                    this.repoTreeView.SelectedNode = target;
                    this.repoTreeView.Focus();
                }
            }
            finally
            {
                this.dontRequireItemFlag = false;
            }
        }

        /// <summary>
        /// Orders sibling nodes by their text using a current-culture string comparison.
        /// </summary>
        private class FolderBrowserComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                TreeNode n1 = x as TreeNode;
                TreeNode n2 = y as TreeNode;
                // If x is not a TreeNode it sorts first; otherwise, if y is not a TreeNode, x
                // sorts after it.
                if (n1 == null)
                {
                    return int.MinValue;
                }
                if (n2 == null)
                {
                    return int.MaxValue;
                }

                return String.Compare(n1.Text, n2.Text);
            }
        }
    }
}
