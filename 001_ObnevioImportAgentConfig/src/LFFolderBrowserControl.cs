/*
 * Shows Obnevio repositories and their folders as a lazily loaded tree in a WinForms user control,
 * and turns tree activity into events for the host. The Load handler builds the icon list and a
 * single top node: one repository when RootRepository is set, otherwise a repository-list node.
 * Folder nodes start with a placeholder child, so expanding or selecting an unloaded node raises
 * ItemsRequired. The host answers by calling UpdateSubFolders or AddSubFolders with the children.
 * Paths move both ways: GetLFPath builds an ObnevioPath from a node, and FindNode finds a node
 * from a path by matching each backslash-separated segment against node names. Two flags stop the
 * selection handler from raising events while the control changes the tree itself.
 */
using Obnevio.ImportAgent.Config.LocalResources;
using Obnevio.ImportAgent.Config.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Obnevio.ImportAgent.Config
{
    public class LFFolderBrowserControl : UserControl
    {
        #region Enum, Static fields, const

        /// <summary>
        /// Bit flags that pick icon variants; GetImageKey turns each set flag into a suffix on a
        /// base image key.
        /// </summary>
        [Flags]
        private enum ImageProperty
        {
            /// <summary>
            /// No variant: the plain base icon.
            /// </summary>
            None = 0x0,
            /// <summary>
            /// Appends "Open": the icon shown while the node is selected.
            /// </summary>
            Selected = 0x1,
            /// <summary>
            /// Appends "Mask": the tinted icon for entries with a nonzero TemplateColor.
            /// </summary>
            Mask = 0x2,
            /// <summary>
            /// Appends "Shortcut": the icon with the shortcut overlay.
            /// </summary>
            Shortcut = 0x4
        }

        /// <summary>
        /// Base keys for the image list; the Load handler registers each one with its variants.
        /// </summary>
        private const string ImageLFKey = "LF";
        private const string ImageRepoKey = "Repo";
        private const string ImageWARepoKey = "WARepo";
        private const string ImageFolderKey = "Folder";
        private const string ImageRecordFolderKey = "RecordFolder";
        private const string ImageRecordSeriesKey = "RecordSeries";
        /// <summary>
        /// Suffixes are appended in the order Selected, Mask, Shortcut, so a selected masked folder
        /// uses "FolderOpenMask".
        /// </summary>
        private const string ImageSelectedSuffix = "Open";
        private const string ImageMaskSuffix = "Mask";
        private const string ImageShortcutSuffix = "Shortcut";

        /// <summary>
        /// Every icon is loaded and stored at this 16x16 size.
        /// </summary>
        private static readonly Size ICON_SIZE = new Size(16, 16);

        /// <summary>
        /// Separator that both splits and builds the path strings.
        /// </summary>
        private static readonly char LfPathSeparator = '\\';
        /// <summary>
        /// Marks placeholder children by identity in their Tag: a node whose only child carries
        /// this object has not loaded its children yet but still shows an expander.
        /// </summary>
        private static readonly object Zombie = new object();
        #endregion Enum, Static fields, const

        #region Class members

        /// <summary>
        /// When false, UpdateSubFolders leaves out entries marked as shortcuts.
        /// </summary>
        private bool showShortCut;
        /// <summary>
        /// Set by the public SelectFolder; while set, BeforeSelect does not raise FolderSelected
        /// for nodes that are already loaded.
        /// </summary>
        private bool interSelectFlag; //flag for no events when selecting inner nodes
        /// <summary>
        /// While set, BeforeSelect returns at once and raises nothing.
        /// </summary>
        private bool dontRequireItemFlag; //flag for no events and UI updating when restoring nodes
        /// <summary>
        /// Cache behind the Root property; the Load handler fills only a local of the same name, so
        /// the cache starts empty.
        /// </summary>
        private TreeNode root; // root of displayed folders
        /// <summary>
        /// Set by the public SelectFolder, and only when FolderSelected has subscribers.
        /// </summary>
        private bool nodeExisted;
        private System.ComponentModel.IContainer components;
        private TreeView repoTreeView;

        #endregion Class members

        #region Events

        /// <summary>
        /// Raised for a loaded node the user selects, and once by SelectFolder for the target node;
        /// the args carry repository, path and entry id.
        /// </summary>
        public event EventHandler<FolderBrowserEventArgs> FolderSelected;
        /// <summary>
        /// Raised when a node with no real children is expanded or selected, asking the host to
        /// supply them.
        /// </summary>
        public event EventHandler<FolderBrowserEventArgs> ItemsRequired;
        /// <summary>
        /// Raised after every selection change, with empty args.
        /// </summary>
        public event EventHandler<FolderBrowserEventArgs> SelectionChanged;

        #endregion Events

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public LFFolderBrowserControl()
        {
            // Creates the tree view and connects its BeforeExpand, BeforeSelect and AfterSelect
            // handlers.
            InitializeComponent();
            // Keeps the selected node highlighted while the tree does not have focus.
            this.repoTreeView.HideSelection = false;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Read by the Load handler, so RootRepository must be set before the control loads.
        /// </summary>
        private bool SingleRepoMode { get { return this.RootRepository != null; } }

        /// <summary>
        /// Top-level node of the tree, cached after the first lookup that finds one.
        /// </summary>
        private TreeNode Root
        {
            get
            {
                if (root == null)
                {
                    // TopNode may be a nested node when the tree is scrolled, so the lookup walks
                    // up to its top-level ancestor. Before Load adds a node this gives null and
                    // nothing is cached.
                    root = this.GetParentNode(this.repoTreeView.TopNode);
                }
                return root;
            }
        }

        /// <summary>
        /// Whether there is a node existing as a specific folder was selected
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool NodeExisted
        {
            // Only meaningful after a call to SelectFolder(ObnevioPath) made while FolderSelected
            // had subscribers.
            get { return nodeExisted; }
        }

        /// <summary>
        /// Read by UpdateSubFolders only; AddSubFolders always leaves out shortcuts.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool ShowShortCut
        {
            get
            {
                return showShortCut;
            }
            set
            {
                showShortCut = value;
            }
        }

        /// <summary>
        /// Set this before Load to show a single repository instead of the repository list.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ObnevioPath RootRepository { get; set; }

        [System.ComponentModel.Browsable(false)]
        public ObnevioPath SelectedFolder
        {
            get
            {
                // Builds a path from the selected node, so null when nothing is selected.
                TreeNode focusedNode = repoTreeView.SelectedNode;
                if (focusedNode == null) return null;
                return GetLFPath(focusedNode);
            }
        }

        /// <summary>
        /// Null when nothing is selected or when the selected node's Tag is not an entry, such as
        /// the top node or a placeholder.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ObnevioEntryItem SelectedEntryItem
        {
            get
            {
                TreeNode focusedNode = repoTreeView.SelectedNode;
                if (focusedNode == null) return null;
                return focusedNode.Tag as ObnevioEntryItem;
            }
        }

        #endregion Properties

        #region Private static methods

        /// <summary>
        /// True only when every bit of p2 is set in p1; None is contained in any value.
        /// </summary>
        private static bool HasProperty(ImageProperty p1, ImageProperty p2)
        {
            return (p1 & p2) == p2;
        }

        /// <summary>
        /// Repository nodes are recognised by image key alone, whether they are web or regular
        /// repositories.
        /// </summary>
        private static bool IsRepoKey(string imagekey)
        {
            return imagekey == ImageWARepoKey || imagekey == ImageRepoKey;
        }

        /// <summary>
        /// Example: base "RecordFolder" with Selected | Mask gives "RecordFolderOpenMask".
        /// </summary>
        private static string GetImageKey(string baseKey, ImageProperty imgProp)
        {
            StringBuilder keyBuilder = new StringBuilder(baseKey);
            if (HasProperty(imgProp, ImageProperty.Selected))
            {
                keyBuilder.Append(ImageSelectedSuffix);
            }
            if (HasProperty(imgProp, ImageProperty.Mask))
            {
                keyBuilder.Append(ImageMaskSuffix);
            }
            if (HasProperty(imgProp, ImageProperty.Shortcut))
            {
                keyBuilder.Append(ImageShortcutSuffix);
            }
            return keyBuilder.ToString();
        }

        #endregion Private static methods

        #region Private methods

        /// <summary>
        /// Recurses up through Parent and returns the top-level ancestor, or the node itself when
        /// it has no parent.
        /// </summary>
        private TreeNode GetParentNode(TreeNode node)
        {
            if (node == null) return null;
            if (node.Parent == null) return node;
            return GetParentNode(node.Parent);
        }

        /// <summary>
        /// Finds the node for a path in either tree layout; returns null when there is no match or
        /// the path's branch has not loaded yet.
        /// </summary>
        private TreeNode FindNode(ObnevioPath lfPath)
        {
            // A trailing separator is added so the last segment ends in a separator too, because
            // each recursive step matches "name\".
            string fullPath = lfPath.FullPath;
            if (!fullPath.EndsWith(new String(LfPathSeparator, 1)))
            {
                fullPath += LfPathSeparator;
            }
            // In single mode the path must start with the root repository's name. In list mode the
            // repository-list node is not part of any path, so each repository under it is tried
            // in turn.
            if (SingleRepoMode)
            {
                return FindNode(fullPath, Root);
            }
            else if (Root != null)
            {
                foreach (TreeNode node in Root.Nodes)
                {
                    TreeNode result = FindNode(fullPath, node);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matches one segment per level. Example: "\R\A\B\" at node R trims to "R\A\B\" and leaves
        /// "A\B\". Child A leaves "B\", and child B leaves an empty rest, so B is returned.
        /// </summary>
        private TreeNode FindNode(string lfPath, TreeNode node)
        {
            // A null node or path, or a path made only of separators, matches nothing.
            if (node == null || lfPath == null) return null;
            string cutPath = lfPath.TrimStart(LfPathSeparator);
            if (string.IsNullOrEmpty(cutPath)) return null;
            string repo = null;
            // Repository nodes may display a name other than the repository name, so their entry's
            // RepoName is matched first; Text is the fallback.
            if (IsRepoKey(node.ImageKey))
            {
                ObnevioEntryItem item = node.Tag as ObnevioEntryItem;
                if (item != null)
                {
                    repo = item.RepoName;
                }
            }
            if (string.IsNullOrEmpty(repo))
            {
                repo = node.Text;
            }
            string repoPiece = repo + LfPathSeparator;
            // Names are compared ignoring case, so "repo\" matches the node "Repo".
            if (!cutPath.StartsWith(repoPiece, StringComparison.InvariantCultureIgnoreCase)) return null;
            string subPath = cutPath.Substring(repoPiece.Length);
            // Nothing left after this segment means this node is the target.
            if (string.IsNullOrEmpty(subPath)) return node;
            // look at folders in subfolders
            foreach (TreeNode n in node.Nodes)
            {
                // Stops at the first child that matches; children with equal names past the first
                // match are not searched.
                TreeNode result = FindNode(subPath, n);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the same segment matching as FindNode, but selects each matching node on the way
        /// down. Selecting raises BeforeSelect, which may request the children of unloaded nodes.
        /// </summary>
        private void SelectFolder(string lfPath, TreeNode node)
        {
            // Like FindNode, a null or separator-only path stops the walk.
            if (node == null || lfPath == null) return;
            string cutPath = lfPath.TrimStart(LfPathSeparator);
            if (string.IsNullOrEmpty(cutPath)) return;
            string repo = null;
            if (IsRepoKey(node.ImageKey))
            {
                ObnevioEntryItem item = node.Tag as ObnevioEntryItem;
                if (item != null)
                {
                    repo = item.RepoName;
                }
            }
            if (string.IsNullOrEmpty(repo))
            {
                repo = node.Text;
            }
            string repoPiece = repo + LfPathSeparator;
            if (!cutPath.StartsWith(repoPiece, StringComparison.InvariantCultureIgnoreCase)) return;
            // Assigning the node that is already selected raises no select event, so that node is
            // expanded directly instead.
            if (repoTreeView.SelectedNode != node)
            {
                repoTreeView.SelectedNode = node;
            }
            else
            {
                node.Expand();
            }
            // The walk then continues only into children present when the loop starts.
            string subPath = cutPath.Substring(repoPiece.Length);
            if (string.IsNullOrEmpty(subPath))
            {
                // The target is expanded; for a node with only a placeholder this raises
                // BeforeExpand and so ItemsRequired.
                node.Expand();
                return;
            }
            // look at folders in subfolders
            foreach (TreeNode n in node.Nodes)
            {
                // Every child is tried, not just the first match, and non-matching children return
                // at their StartsWith check.
                SelectFolder(subPath, n);
            }
        }

        /// <summary>
        /// Example: node B under A under repository R builds "\" then "\B\" then "\A\B\", then
        /// stops at R and gives ObnevioPath(R's RepoName or Text, "\A\B\").
        /// </summary>
        private ObnevioPath GetLFPath(TreeNode node)
        {
            if (node == null) return null;
            StringBuilder sbPath = new StringBuilder();
            // Starts with the trailing separator, so folder paths always end in "\".
            sbPath.Insert(0, @"\");
            //generate the lf path from folders on the foldertree
            for (TreeNode cNode = node; cNode != null; cNode = cNode.Parent)
            {
                // The first repository-keyed ancestor ends the walk and supplies the repository;
                // the names of nodes above it are not included.
                if (IsRepoKey(cNode.ImageKey))
                {
                    ObnevioEntryItem item = cNode.Tag as ObnevioEntryItem;
                    if (item != null)
                    {
                        return new ObnevioPath(item.RepoName, sbPath.ToString());
                    }
                    else
                    {
                        return new ObnevioPath(cNode.Text, sbPath.ToString());
                    }
                }
                // Inserting at index 0 while climbing gives root-to-leaf order.
                sbPath.Insert(0, cNode.Text);
                sbPath.Insert(0, @"\");
            }
            // unknown
            return new ObnevioPath(null, sbPath.ToString());
        }

        #endregion Private methods

        #region Private Event methods

        /// <summary>
        /// Chooses the image key for an entry's node and creates any tinted or overlaid variant on
        /// first use. Because it stores into the tree's image list, it needs the Load handler to
        /// have run.
        /// </summary>
        private string GetImageKeyFromEntry(ObnevioEntryItem entry, bool selected)
        {
            // Repository roots use the plain repository icons, with no selected, mask or shortcut
            // variant.
            if (entry.IsRoot)
            {
                if (!entry.IsWeb)
                    return ImageRepoKey;
                else
                    return ImageWARepoKey;
            }
            // Record series comes before record folder, so an entry flagged as both gets the
            // series icon.
            string imgKey = null;
            if (entry.IsRecordSeries)
            {
                imgKey = ImageRecordSeriesKey;
            }
            else if (entry.IsRecordFolder)
            {
                imgKey = ImageRecordFolderKey;
            }
            else
            {
                imgKey = ImageFolderKey;
            }
            // A nonzero TemplateColor means the entry is drawn in the tinted mask variant.
            bool hasMask = entry.TemplateColor != 0;

            ImageProperty imgProp = selected ? ImageProperty.Selected : ImageProperty.None;
            if (hasMask)
            {
                imgProp |= ImageProperty.Mask;
            }

            // imgKey names a variant registered at Load, so it is where the source image is found
            // when a new variant has to be made.
            imgKey = GetImageKey(imgKey, imgProp);
            // For shortcuts, the Selected and Mask flags are replaced by Shortcut before the final
            // suffix is added.
            if (entry.IsShortcut)
            {
                imgProp = ImageProperty.Shortcut;//shortcut never is selected and never has mask
            }

            // The cache key adds suffixes to imgKey and, for masked entries, the color number.
            // Each color and shortcut combination therefore gets its own image-list entry.
            string key = GetImageKey(imgKey, imgProp);
            if (hasMask)
            {
                // The color's decimal text makes the key differ for each template color.
                string Color = Convert.ToString(entry.TemplateColor);
                key += Color;
            }
            ImageList imageList = this.repoTreeView.ImageList;
            // Images are built only on a miss, so later entries with the same key reuse the cached
            // image.
            if (!imageList.Images.ContainsKey(key))
            {
                Image image = imageList.Images[imgKey];
                if (hasMask)
                {
                    // TemplateColor is read as a Win32 COLORREF value.
                    Color color = ColorTranslator.FromWin32(entry.TemplateColor);
                    image = IconsUtil.DrawIconColor(image, color);
                }
                if (entry.IsShortcut)
                {
                    // The shortcut overlay is applied after any tint, on top of the tinted image.
                    image = IconsUtil.GetOverlayIcon(image, IconsUtil.GetRawImage("pack://application:,,,/ImportAgentLibrary;component/Resources/Shortcut.bmp"), false).ToBitmap();
                }
                // Cached under the full key, which is then returned for use as the node's ImageKey
                // or SelectedImageKey.
                imageList.Images.Add(key, image);
            }
            return key;
        }

        /// <summary>
        /// Runs once when the control loads: it registers the base icons and creates the single top
        /// node. All later node building uses the image keys added here.
        /// </summary>
        private void FolderBrowserControl_Load(object sender, EventArgs e)
        {
            // 32-bit depth keeps the icons' alpha channel.
            ImageList imgList = new ImageList();
            imgList.ColorDepth = ColorDepth.Depth32Bit;
            imgList.ImageSize = ICON_SIZE;
            Icon iconLF = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/LF.ico"), ICON_SIZE);
            Icon iconRepo = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/Repository.ico"), ICON_SIZE);
            Icon iconWARepo = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/WARepository.ico"), ICON_SIZE);

            Icon iconFolder = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/Folder.ico"), ICON_SIZE);
            Icon iconMask = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/FolderMask.ico"), ICON_SIZE);
            Icon iconOpen = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/OpenFolder.ico"), ICON_SIZE);
            Icon iconOpenMask = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/OpenFolderMask.ico"), ICON_SIZE);

            Icon iconRecordFolder = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/RecordFolder.ico"), ICON_SIZE);
            Icon iconRecordMask = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/RecordFolderMask.ico"), ICON_SIZE);
            Icon iconRecordOpen = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/RecordFolderOpen.ico"), ICON_SIZE);
            Icon iconRecordOpenMask = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/RecordFolderOpenMask.ico"), ICON_SIZE);

            Icon iconRecordSeries = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/RecordSeries.ico"), ICON_SIZE);
            Icon iconRecordSeriesMask = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/RecordSeriesMask.ico"), ICON_SIZE);
            Icon iconRecordSeriesOpen = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/RecordSeriesOpen.ico"), ICON_SIZE);
            Icon iconRecordSeriesOpenMask = new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/RecordSeriesOpenMask.ico"), ICON_SIZE);

            // main icons
            imgList.Images.Add(ImageLFKey, iconLF);
            // Repository icons have no selected or mask variants; GetImageKeyFromEntry never adds
            // suffixes to them.
            imgList.Images.Add(ImageRepoKey, iconRepo);
            imgList.Images.Add(ImageWARepoKey, iconWARepo);

            // folder icon
            imgList.Images.Add(ImageFolderKey, iconFolder);
            // Each folder kind gets four icons: plain, mask, open and open-mask, under the keys
            // GetImageKey builds later.
            imgList.Images.Add(GetImageKey(ImageFolderKey, ImageProperty.Mask), iconMask);
            imgList.Images.Add(GetImageKey(ImageFolderKey, ImageProperty.Selected), iconOpen);
            imgList.Images.Add(GetImageKey(ImageFolderKey, ImageProperty.Selected | ImageProperty.Mask), iconOpenMask);

            // record icons
            imgList.Images.Add(ImageRecordFolderKey, iconRecordFolder);
            imgList.Images.Add(GetImageKey(ImageRecordFolderKey, ImageProperty.Mask), iconRecordMask);
            imgList.Images.Add(GetImageKey(ImageRecordFolderKey, ImageProperty.Selected), iconRecordOpen);
            imgList.Images.Add(GetImageKey(ImageRecordFolderKey, ImageProperty.Selected | ImageProperty.Mask), iconRecordOpenMask);

            // series icons
            imgList.Images.Add(ImageRecordSeriesKey, iconRecordSeries);
            imgList.Images.Add(GetImageKey(ImageRecordSeriesKey, ImageProperty.Mask), iconRecordSeriesMask);
            imgList.Images.Add(GetImageKey(ImageRecordSeriesKey, ImageProperty.Selected), iconRecordSeriesOpen);
            imgList.Images.Add(GetImageKey(ImageRecordSeriesKey, ImageProperty.Selected | ImageProperty.Mask), iconRecordSeriesOpenMask);

            // set treeview
            this.repoTreeView.ImageList = imgList;
            // Replaces any existing nodes with one top node.
            this.repoTreeView.Nodes.Clear();
            TreeNode root = new TreeNode();
            // In single mode the top node is the repository itself, so paths start with its name.
            // Otherwise the top node only holds the list and is left out of every path.
            if (SingleRepoMode)
            {
                root.Text = RootRepository.Repository;
                root.ImageKey = ImageRepoKey;
                root.SelectedImageKey = ImageRepoKey;
            }
            else
            {
                root.Text = DialogResources.LoadRepList;
                root.ImageKey = ImageLFKey;
                root.SelectedImageKey = ImageLFKey;
            }
            // The top node gets no placeholder child; in list mode its children come from
            // UpdateSubFolders with a null path.
            this.repoTreeView.Nodes.Add(root);

            // Setting a sorter sorts every level by node text, and nodes added later are placed in
            // order.
            this.repoTreeView.TreeViewNodeSorter = new FolderBrowserComparer();
        }

        /// <summary>
        /// Orders tree nodes by text with the current culture's string comparison.
        /// </summary>
        private class FolderBrowserComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                TreeNode tx = x as TreeNode;
                TreeNode ty = y as TreeNode;
                // A non-node sorts before anything and a node sorts after a non-node; two
                // non-nodes also give MinValue.
                if (tx == null)
                {
                    return int.MinValue;
                }
                if (ty == null)
                {
                    return int.MaxValue;
                }
                return string.Compare(tx.Text, ty.Text);
            }
        }

        /// <summary>
        /// Asks the host for children the first time a node is expanded. The host is expected to
        /// fill them in through UpdateSubFolders.
        /// </summary>
        private void repoTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Loaded nodes expand normally. Only a node with no children or a lone placeholder
            // child goes on to the request.
            if (e.Node.Nodes.Count > 1 || e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag != Zombie)
                return;

            try
            {
                // With no subscriber, or for a node without an entry such as the top node,
                // expansion goes ahead and shows nothing new.
                if (ItemsRequired != null)
                {
                    ObnevioEntryItem item = e.Node.Tag as ObnevioEntryItem;
                    if (item != null)
                    {
                        // The repository and path come from the node's ancestors; the id comes
                        // from the node's own entry.
                        ObnevioPath path = GetLFPath(e.Node);
                        FolderBrowserEventArgs arg = new FolderBrowserEventArgs()
                        {
                            EntryPath = path.Path,
                            ConnectorID = path.Repository,
                            EntryId = item.Id,
                            Action = e.Action
                        };

                        // Whatever the handler throws is caught below and cancels the expansion.
                        ItemsRequired(this, arg);
                    }
                }
            }
            catch (Exception)
            {
                // do not allow to expand, if items cannot be loaded
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Turns a selection into FolderSelected for a loaded node, or ItemsRequired for an
        /// unloaded one. Exceptions from either handler are swallowed, so the selection still goes
        /// ahead.
        /// </summary>
        private void repoTreeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            try
            {
                if (e.Node == null) return;
                // Set by UpdateSubFolders, ResetFolders and Focus while they change the tree or
                // the selection themselves.
                if (dontRequireItemFlag) return;
                ObnevioEntryItem item = e.Node.Tag as ObnevioEntryItem;
                // Unlike BeforeExpand, this runs for the top node too; with no entry in its Tag,
                // EntryId becomes -1.
                ObnevioPath path = GetLFPath(e.Node);
                FolderBrowserEventArgs arg = new FolderBrowserEventArgs()
                {
                    EntryPath = path.Path,
                    ConnectorID = path.Repository,
                    EntryId = item == null ? -1 : item.Id,
                    Action = e.Action
                };

                // Same loaded test as BeforeExpand: real children mean the folder content is
                // known.
                if (e.Node.Nodes.Count > 1 || e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag != Zombie)
                {
                    // During the public SelectFolder walk the intermediate nodes stay silent, and
                    // the call raises FolderSelected once itself.
                    if (!interSelectFlag)
                    {
                        if (FolderSelected != null)
                        {
                            FolderSelected(this, arg);
                        }
                    }
                }
                else if (ItemsRequired != null)
                {
                    // An unloaded node asks for its items whether or not the selection is
                    // programmatic.
                    ItemsRequired(this, arg);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raised after every selection, user or programmatic, with no details; the host reads
        /// SelectedFolder or SelectedEntryItem for them.
        /// </summary>
        private void repoTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // AfterSelect is not checked against the two flags.
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new FolderBrowserEventArgs());
            }
        }

        #endregion Private Event methods

        #region Public methods

        #region Overload UpdateSubFolders
        /// <summary>
        /// Update tree via changed path
        /// </summary>
        /// <param name="lfPath"></param>
        /// <param name="subfolders"></param>
        public void UpdateSubFolders(ObnevioPath lfPath, IEnumerable<ObnevioEntryItem> subfolders, TreeViewAction action)
        {
            // Once items arrive, the list node's text changes from the loading text to the loaded
            // text.
            if (Root != null && Root.ImageKey == ImageLFKey)
            {
                Root.Text = DialogResources.LoadedRepList;
            }
            // A null path means the repository list under Root. A path that does not resolve means
            // the call does nothing.
            TreeNode parentNode = lfPath != null ? FindNode(lfPath) : Root;
            if (parentNode == null) return;

            // Clearing may change the selection, and the flag makes any BeforeSelect raised
            // meanwhile return at once.
            dontRequireItemFlag = true;
            bool ensureChecked = false;
            // With a path, the node's old children, including the placeholder, are replaced. With
            // no path, existing top entries are kept and duplicates are skipped.
            if (lfPath != null)
            {
                // if you reset a folder, you want to clear it first
                parentNode.Nodes.Clear();
            }
            else
            {
                // if you want to load root repo list, you want to ensure every top tree is not Loading
                ensureChecked = true;
            }
            // Cleared before the loop, so any selection events raised while adding are handled
            // normally.
            dontRequireItemFlag = false;
            foreach (ObnevioEntryItem e in subfolders)
            {
                // Only folders, record folders, record series and repository roots become nodes;
                // other entries are dropped.
                if (e.IsFolder || e.IsRecordFolder || e.IsRecordSeries || e.IsRoot)
                {
                    if (this.ShowShortCut || !e.IsShortcut)
                    {
                        // Duplicates are checked only when the repository list is loaded (null
                        // path), by exact, case-sensitive name match.
                        if (ensureChecked)
                        {
                            // ensure no two repos at same level have the same name 
                            // not considering case for now
                            bool exists = false;
                            foreach (TreeNode node in parentNode.Nodes)
                            {
                                // A repository node first shown under its RepoName is renamed to
                                // the entry's display name. Example: node "Repo1" with an entry
                                // named "Main" whose RepoName is "Repo1" is renamed "Main", then
                                // found as a duplicate and skipped.
                                if (e.IsRoot)
                                {
                                    // if root is reglar repo and is called "Loading Repository List", then rename it
                                    if (parentNode == Root && node.Text == e.RepoName && string.Compare(e.Name, e.RepoName) != 0)
                                    {
                                        node.Text = e.Name;
                                    }
                                }
                                if (node.Text == e.Name)
                                {
                                    exists = true;
                                    break;
                                }
                            }
                            // An existing node keeps its children and its Tag; the new entry is
                            // not stored.
                            if (exists) continue;
                        }

                        // The node keeps its entry in Tag, which GetLFPath, FindNode and the event
                        // handlers read.
                        TreeNode newNode = new TreeNode(e.Name);
                        newNode.ImageKey = GetImageKeyFromEntry(e, false);
                        newNode.SelectedImageKey = GetImageKeyFromEntry(e, true);
                        newNode.Tag = e;
                        // The placeholder gives every new node an expander, and its Zombie tag
                        // makes the first expand or select request real children.
                        newNode.Nodes.Add(new TreeNode() { ImageKey = ImageFolderKey, SelectedImageKey = ImageFolderKey, Tag = Zombie });
                        parentNode.Nodes.Add(newNode);
                    }
                }
            }
            // Nodes that are already expanded stay so; a collapsed parent opens only for mouse or
            // expand actions, so keyboard and unknown actions leave it collapsed.
            if (!parentNode.IsExpanded)    // keep it not changing now
            {
                if (action == TreeViewAction.ByMouse || action == TreeViewAction.Expand)
                {
                    parentNode.Expand();
                }
            }
        }
        #endregion Overload UpdateSubFolders

        /// <summary>
        /// add subfolders to existings subfolders under a parent path
        /// </summary>
        /// <param name="lfPath"></param>
        /// <param name="subfolders"></param>
        public void AddSubFolders(ObnevioPath lfPath, IEnumerable<ObnevioEntryItem> subfolders)
        {
            // Same loaded-text update as in UpdateSubFolders.
            if (Root != null && Root.ImageKey == ImageLFKey)
            {
                Root.Text = DialogResources.LoadedRepList;
            }
            // Same target lookup as UpdateSubFolders.
            TreeNode parentNode = lfPath != null ? FindNode(lfPath) : Root;
            if (parentNode == null) return;

            // Adds to the existing children without clearing them and without checking for
            // duplicates.
            foreach (ObnevioEntryItem e in subfolders)
            {
                // Shortcuts are skipped here whatever ShowShortCut says.
                if (!e.IsShortcut)
                {
                    if (e.IsFolder || e.IsRecordFolder || e.IsRecordSeries || e.IsRoot)
                    {
                        TreeNode newNode = new TreeNode(e.Name);
                        newNode.ImageKey = GetImageKeyFromEntry(e, false);
                        newNode.SelectedImageKey = GetImageKeyFromEntry(e, true);
                        newNode.Tag = e;
                        // New nodes load lazily, like those made by UpdateSubFolders.
                        newNode.Nodes.Add(new TreeNode() { ImageKey = ImageFolderKey, SelectedImageKey = ImageFolderKey, Tag = Zombie });
                        parentNode.Nodes.Add(newNode);
                    }
                }
            }
            // Expands the parent whatever caused the call.
            if (!parentNode.IsExpanded)    // keep it not changing now
            {
                parentNode.Expand();
            }
        }

        /// <summary>
        /// focus and select a specified folder
        /// </summary>
        /// <param name="lfPath"></param>
        public void SelectFolder(ObnevioPath lfPath)
        {
            // Selects the node for a path step by step, then reports the target through
            // FolderSelected. The finally block clears interSelectFlag even if a handler throws.
            try
            {
                // Keeps the walk from raising FolderSelected for each node it passes.
                interSelectFlag = true; // no selection event triggered
                if (lfPath != null)
                {
                    // The path is normalised as in FindNode, ending in a separator.
                    string fullPath = lfPath.FullPath;
                    if (!fullPath.EndsWith(new String(LfPathSeparator, 1)))
                    {
                        fullPath += LfPathSeparator;
                    }
                    // In list mode every repository node is tried; only the one whose name matches
                    // the first segment goes deeper.
                    if (SingleRepoMode)
                    {
                        SelectFolder(fullPath, Root);
                    }
                    else if (Root != null)
                    {
                        // Root is read on each call; a null result skips the walk.
                        foreach (TreeNode node in Root.Nodes)
                        {
                            SelectFolder(fullPath, node);
                        }
                    }
                }
                // The target lookup, and so the nodeExisted update, happen only when
                // FolderSelected has subscribers.
                if (FolderSelected != null)
                {
                    // we still need to know what folder is selected.
                    nodeExisted = false;
                    // Searched again because the walk may have loaded children on the way.
                    TreeNode node = lfPath != null ? FindNode(lfPath) : null;
                    if (node != null)
                    {
                        ObnevioEntryItem item = node.Tag as ObnevioEntryItem;
                        if (item != null)
                        {
                            FolderBrowserEventArgs arg = new FolderBrowserEventArgs();
                            arg.ConnectorID = lfPath.Repository;
                            arg.EntryPath = lfPath.Path;
                            arg.EntryId = item.Id;

                            // Raised only when the target node holds an entry.
                            FolderSelected(this, arg);
                        }
                        // Scrolls and expands ancestors so the found node can be seen, whether or
                        // not it held an entry.
                        node.EnsureVisible();
                        nodeExisted = true;
                    }
                }
            }
            finally
            {
                // Cleared in finally so a throwing handler cannot leave selection events turned
                // off.
                interSelectFlag = false;
            }
        }

        /// <summary>
        /// Discards a node's loaded children so the next expand or select asks the host again.
        /// </summary>
        public void ResetFolders(ObnevioPath lfPath)
        {
            // Set around the clear because removing children may move the selection.
            dontRequireItemFlag = true;
            TreeNode node = FindNode(lfPath);
            if (node != null)
            {
                // if you reset a folder, you want to clear it first
                node.Nodes.Clear();
                // and add a dummy node so that you can trigger to reload
                node.Nodes.Add(new TreeNode() { ImageKey = ImageFolderKey, SelectedImageKey = ImageFolderKey, Tag = Zombie });
                // Collapsing hides the placeholder, and the next expand raises ItemsRequired
                // because it is the only child.
                node.Collapse();
            }
            // A throw from FindNode here would leave the flag set, as there is no finally.
            dontRequireItemFlag = false;
        }

        /// <summary>
        /// remove selected folders
        /// </summary>
        /// <param name="lfPath"></param>
        public void RemoveFolders(ObnevioPath lfPath)
        {
            // Nothing happens when the path has no node.
            TreeNode node = FindNode(lfPath);
            if (node != null)
            {
                // Top-level nodes have no parent and are never removed.
                TreeNode parent = node.Parent;
                // if the only node is zombie, add another zombie node back, otherwise the expand 
                // plus sign will disappear
                if (parent != null && parent.Nodes.Count == 1 && !IsRepoKey(node.ImageKey))
                {
                    // Repository nodes are left out of this step, so removing the last repository
                    // leaves the list node with no children.
                    parent.Nodes.Add(new TreeNode() { ImageKey = ImageFolderKey, SelectedImageKey = ImageFolderKey, Tag = Zombie });
                }
                if (parent != null)
                {
                    // Selecting the parent first keeps a selection after the node goes. Because
                    // that selection is not guarded, it may raise FolderSelected or ItemsRequired.
                    repoTreeView.SelectedNode = parent;
                    node.Remove();
                }
            }
        }

        /// <summary>
        /// focus on a folder
        /// </summary>
        /// <param name="lfPath"></param>
        public void Focus(ObnevioPath lfPath)
        {
            // Selects and focuses the node for a path without raising FolderSelected or
            // ItemsRequired; SelectionChanged still fires.
            try
            {
                // A path that has no node leaves the selection and the focus as they were.
                dontRequireItemFlag = true;
                TreeNode focusNode = FindNode(lfPath);
                if (focusNode != null)
                {
                    // A programmatic selection; BeforeSelect sees the flag and returns at once.
                    repoTreeView.SelectedNode = focusNode;
                    repoTreeView.Focus();
                }
            }
            finally
            {
                // Cleared in finally so later user selections raise events again.
                dontRequireItemFlag = false;
            }
        }
        #endregion Public methods

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in the shown code, so it stays null and only the base
            // dispose runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the tree view and takes its layout and other settings from the control's
        /// resources. It wires the three tree handlers and the Load handler that sets up icons and
        /// the top node.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LFFolderBrowserControl));
            this.repoTreeView = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // repoTreeView
            // 
            resources.ApplyResources(this.repoTreeView, "repoTreeView");
            this.repoTreeView.ItemHeight = 19;
            this.repoTreeView.Name = "repoTreeView";
            this.repoTreeView.ShowRootLines = false;
            this.repoTreeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.repoTreeView_BeforeExpand);
            this.repoTreeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.repoTreeView_BeforeSelect);
            this.repoTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.repoTreeView_AfterSelect);
            // 
            // LFFolderBrowserControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.repoTreeView);
            this.Name = "FolderBrowserControl";
            this.Load += new System.EventHandler(this.FolderBrowserControl_Load);
            this.ResumeLayout(false);
        }
    }
}
