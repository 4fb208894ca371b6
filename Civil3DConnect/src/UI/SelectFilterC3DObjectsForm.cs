/*
 * Shows the Civil 3D objects of the active drawing as a checkable tree grouped by ParentNodeType,
 * and keeps a Selection of handles in step with the check boxes. On Load, each category is filled
 * from the collector, corridors get feature-line, surface and solid sub-nodes, and clones go to a
 * hidden cache that the search box rebuilds the tree from. OnAfterCheck pushes user checks down
 * and up the tree and records them, while the toolbar buttons change checks with that handler
 * suppressed and rebuild the selection themselves. Node tags decide handling: a Civil3DObject, a
 * long handle, a string code name, or a ParentNodeType.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Properties;
using Civil3DConnect.Proxies;
using Civil3DConnect.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Civil3DConnect.UI
{
    public partial class SelectFilterC3DObjectsForm : Form
    {
        /// <summary>
        /// Supplies the objects listed under each category; it is called once per category during
        /// LoadCivil3DEntities, always with the shortcut flag.
        /// </summary>
        private readonly IEntityCollector _collector;
        private readonly ICivil3DObjectFactory _objectFactory;
        /// <summary>
        /// Used to start transactions on the active document's database, for reading corridors and
        /// for the interactive pick.
        /// </summary>
        private readonly IApplicationProxy _application;
        /// <summary>
        /// Handles of checked objects plus per-corridor sub-selections. It may be null until
        /// InitSelectionCache creates it, so readers either test for null or call that method
        /// first.
        /// </summary>
        private Selection m_Selection;
        /// <summary>
        /// Never shown on the form: it holds clones of the category nodes as built at load time and
        /// is the source the search box filters from, so the full tree survives after m_treeObjects
        /// is cleared.
        /// </summary>
        private TreeView m_filterTreeViewCache;
        /// <summary>
        /// Passed unchanged as the second argument of every CollectEntities call.
        /// </summary>
        private bool m_bIsRemoveDataShortCut = false;
        /// <summary>
        /// While true, OnAfterCheck returns at once, so bulk or propagated check changes do not
        /// re-enter the handler.
        /// </summary>
        private bool m_bChangingProgrammatically;

        /// <summary>
        /// The cache TreeView is created before InitializeComponent; nothing is loaded here,
        /// because the tree is filled by the Load event.
        /// </summary>
        public SelectFilterC3DObjectsForm(IEntityCollector collector, ICivil3DObjectFactory objectFactory, IApplicationProxy application, bool isRemoveDataShortcut)
        {
            _collector = collector;
            _objectFactory = objectFactory;
            _application = application;
            m_bIsRemoveDataShortCut = isRemoveDataShortcut;
            m_filterTreeViewCache = new TreeView();
            InitializeComponent();
        }

        /// <summary>
        /// Callers may set this before showing the form so the tree opens with those objects
        /// checked, and read it after a DialogResult of OK. When it is non-null the form edits that
        /// same instance in place, including clearing it.
        /// </summary>
        public Selection SelectedObjects
        {
            get { return m_Selection; }
            set { m_Selection = value; }
        }

        /// <summary>
        /// Builds the visible tree and the cache in a fixed category order. The Alignment node has
        /// no objects of its own, since AddTreeNodes returns on a null list, and holds five
        /// alignment sub-categories. Corridor, Surface, CogoPoint, PipeNetwork, PressureNetwork and
        /// Site always appear, even when empty; every other category is added only when it got at
        /// least one object. The cache is only appended to, so this runs once, from the Load
        /// handler.
        /// </summary>
        private void LoadCivil3DEntities()
        {
            m_treeObjects.Nodes.Clear();

            // Alignment
            TreeNode nodeAlignmentParent =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.Alignment));
            nodeAlignmentParent.Tag = ParentNodeType.Alignment;
            AddTreeNodes(nodeAlignmentParent, null);
            // The Alignment parent is attached before its sub-categories are filled; each
            // sub-category is still detached while its children and check states are set.
            m_treeObjects.Nodes.Add(nodeAlignmentParent);

            // Center line
            TreeNode nodeCenterLineAlignment =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.CenterlineAlignment));
            nodeCenterLineAlignment.Tag = ParentNodeType.CenterlineAlignment;
            List<Civil3DObject> listCenterLineChild = _collector.CollectEntities(ParentNodeType.CenterlineAlignment, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodeCenterLineAlignment, listCenterLineChild);
            nodeAlignmentParent.Nodes.Add(nodeCenterLineAlignment);
            // Offset alignment
            TreeNode nodeCurbReturnAlignment =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.OffsetAlignment));
            nodeCurbReturnAlignment.Tag = ParentNodeType.OffsetAlignment;
            List<Civil3DObject> listOffsetChild = _collector.CollectEntities(ParentNodeType.OffsetAlignment, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodeCurbReturnAlignment, listOffsetChild);
            nodeAlignmentParent.Nodes.Add(nodeCurbReturnAlignment);
            // Curb return alignment
            TreeNode nodeCurbReturnAlignment_1 =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.CurbReturnAlignment));
            nodeCurbReturnAlignment_1.Tag = ParentNodeType.CurbReturnAlignment;
            List<Civil3DObject> listCurveChild = _collector.CollectEntities(ParentNodeType.CurbReturnAlignment, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodeCurbReturnAlignment_1, listCurveChild);
            nodeAlignmentParent.Nodes.Add(nodeCurbReturnAlignment_1);
            // Railway alignment
            TreeNode nodeRailwayAlignment =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.RailAlignment));
            nodeRailwayAlignment.Tag = ParentNodeType.RailAlignment;
            List<Civil3DObject> listRailChild = _collector.CollectEntities(ParentNodeType.RailAlignment, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodeRailwayAlignment, listRailChild);
            nodeAlignmentParent.Nodes.Add(nodeRailwayAlignment);
            // Utility alignment
            TreeNode nodeUtilityAlignment =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.UtilityAlignment));
            nodeUtilityAlignment.Tag = ParentNodeType.UtilityAlignment;
            List<Civil3DObject> listUtilityChild = _collector.CollectEntities(ParentNodeType.UtilityAlignment, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodeUtilityAlignment, listUtilityChild);
            nodeAlignmentParent.Nodes.Add(nodeUtilityAlignment);
            // Add node to cache
            m_filterTreeViewCache.Nodes.Add((TreeNode)nodeAlignmentParent.Clone());

            // Corridor
            TreeNode nodeCorridorParent =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.Corridor));
            nodeCorridorParent.Tag = ParentNodeType.Corridor;
            List<Civil3DObject> listCorridorChild = _collector.CollectEntities(ParentNodeType.Corridor, m_bIsRemoveDataShortCut);
            // For corridors, AddTreeNodes also opens each corridor to add its feature-line,
            // surface and solid sub-nodes, so this call does most of the database reads of the
            // load.
            AddTreeNodes(nodeCorridorParent, listCorridorChild);
            m_treeObjects.Nodes.Add(nodeCorridorParent);
            // Add node to cache
            m_filterTreeViewCache.Nodes.Add((TreeNode)nodeCorridorParent.Clone());

            // Surface
            var nodeSurfaceParent =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.Surface));
            nodeSurfaceParent.Tag = ParentNodeType.Surface;
            List<Civil3DObject> listSurfaceChild = _collector.CollectEntities(ParentNodeType.Surface, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodeSurfaceParent, listSurfaceChild);
            m_treeObjects.Nodes.Add(nodeSurfaceParent);
            // Add node to cache
            m_filterTreeViewCache.Nodes.Add((TreeNode)nodeSurfaceParent.Clone());

            var nodeCogoPoint =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.CogoPoint));
            nodeCogoPoint.Tag = ParentNodeType.CogoPoint;
            List<Civil3DObject> listCogoPointChild = _collector.CollectEntities(ParentNodeType.CogoPoint, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodeCogoPoint, listCogoPointChild);
            m_treeObjects.Nodes.Add(nodeCogoPoint);
            // Add node to cache
            m_filterTreeViewCache.Nodes.Add((TreeNode)nodeCogoPoint.Clone());

            var nodeCivilPoint =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.Point));
            nodeCivilPoint.Tag = ParentNodeType.Point;
            List<Civil3DObject> listCivilPointChild = _collector.CollectEntities(ParentNodeType.Point, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodeCivilPoint, listCivilPointChild);
            // From here on, apart from the two network categories and Site, a category is shown
            // and cached only when it has at least one object.
            if (nodeCivilPoint.Nodes.Count > 0)
            {
                m_treeObjects.Nodes.Add(nodeCivilPoint);
                // Add node to cache
                m_filterTreeViewCache.Nodes.Add((TreeNode)nodeCivilPoint.Clone());
            }

            // The pipe and pressure network labels come from the enum member name via ToString
            // rather than from EnumUtils.GetDisplayName.
            var nodePipeNetwork = new TreeNode(ParentNodeType.PipeNetwork.ToString());
            nodePipeNetwork.Tag = ParentNodeType.PipeNetwork;
            List<Civil3DObject> listPipeNetworkChild = _collector.CollectEntities(ParentNodeType.PipeNetwork, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodePipeNetwork, listPipeNetworkChild);
            m_treeObjects.Nodes.Add(nodePipeNetwork);
            // Add node to cache
            m_filterTreeViewCache.Nodes.Add((TreeNode)nodePipeNetwork.Clone());

            var nodePressureNetwork = new TreeNode(ParentNodeType.PressureNetwork.ToString());
            nodePressureNetwork.Tag = ParentNodeType.PressureNetwork;
            List<Civil3DObject> listPressureNetworkChild = _collector.CollectEntities(ParentNodeType.PressureNetwork, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodePressureNetwork, listPressureNetworkChild);
            m_treeObjects.Nodes.Add(nodePressureNetwork);
            // Add node to cache
            m_filterTreeViewCache.Nodes.Add((TreeNode)nodePressureNetwork.Clone());

            var nodeSite =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.Site));
            nodeSite.Tag = ParentNodeType.Site;
            List<Civil3DObject> listSiteChild = _collector.CollectEntities(ParentNodeType.Site, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodeSite, listSiteChild);
            m_treeObjects.Nodes.Add(nodeSite);
            // Add node to cache
            m_filterTreeViewCache.Nodes.Add((TreeNode)nodeSite.Clone());

            var nodeSitelessFeatureLine =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.SitelessFeatureLine));
            nodeSitelessFeatureLine.Tag = ParentNodeType.SitelessFeatureLine;
            List<Civil3DObject> listSitelessFeatureLineChild = _collector.CollectEntities(ParentNodeType.SitelessFeatureLine, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodeSitelessFeatureLine, listSitelessFeatureLineChild);
            if (nodeSitelessFeatureLine.Nodes.Count > 0)
            {
                m_treeObjects.Nodes.Add(nodeSitelessFeatureLine);
                // Add node to cache
                m_filterTreeViewCache.Nodes.Add((TreeNode)nodeSitelessFeatureLine.Clone());
            }
            var nodeLine =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.Line));
            nodeLine.Tag = ParentNodeType.Line;
            List<Civil3DObject> listLineChild = _collector.CollectEntities(ParentNodeType.Line, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodeLine, listLineChild);
            if (nodeLine.Nodes.Count > 0)
            {
                m_treeObjects.Nodes.Add(nodeLine);
                // Add node to cache
                m_filterTreeViewCache.Nodes.Add((TreeNode)nodeLine.Clone());
            }
            var nodePolyline2D =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.Polyline2d));
            nodePolyline2D.Tag = ParentNodeType.Polyline2d;
            List<Civil3DObject> listPolyline2DChild = _collector.CollectEntities(ParentNodeType.Polyline2d, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodePolyline2D, listPolyline2DChild);
            if (nodePolyline2D.Nodes.Count > 0)
            {
                m_treeObjects.Nodes.Add(nodePolyline2D);
                // Add node to cache
                m_filterTreeViewCache.Nodes.Add((TreeNode)nodePolyline2D.Clone());
            }
            var nodePolyline3D =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.Polyline3d));
            nodePolyline3D.Tag = ParentNodeType.Polyline3d;
            List<Civil3DObject> listPolyline3DChild = _collector.CollectEntities(ParentNodeType.Polyline3d, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodePolyline3D, listPolyline3DChild);
            if (nodePolyline3D.Nodes.Count > 0)
            {
                m_treeObjects.Nodes.Add(nodePolyline3D);// Add node to cache
                m_filterTreeViewCache.Nodes.Add((TreeNode)nodePolyline3D.Clone());
            }
            var nodePolyFaceMesh =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.PolyFaceMesh));
            nodePolyFaceMesh.Tag = ParentNodeType.PolyFaceMesh;
            List<Civil3DObject> listPolyFaceMeshChild = _collector.CollectEntities(ParentNodeType.PolyFaceMesh, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodePolyFaceMesh, listPolyFaceMeshChild);
            if (nodePolyFaceMesh.Nodes.Count > 0)
            {
                m_treeObjects.Nodes.Add(nodePolyFaceMesh);
                // Add node to cache
                m_filterTreeViewCache.Nodes.Add((TreeNode)nodePolyFaceMesh.Clone());
            }
            var nodeFace =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.Face));
            nodeFace.Tag = ParentNodeType.Face;
            List<Civil3DObject> listFaceChild = _collector.CollectEntities(ParentNodeType.Face, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodeFace, listFaceChild);
            if (nodeFace.Nodes.Count > 0)
            {
                m_treeObjects.Nodes.Add(nodeFace);
                // Add node to cache
                m_filterTreeViewCache.Nodes.Add((TreeNode)nodeFace.Clone());
            }
            var nodeMesh =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.Mesh));
            nodeMesh.Tag = ParentNodeType.Mesh;
            List<Civil3DObject> listMeshChild = _collector.CollectEntities(ParentNodeType.Mesh, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodeMesh, listMeshChild);
            if (nodeMesh.Nodes.Count > 0)
            {
                m_treeObjects.Nodes.Add(nodeMesh);// Add node to cache
                m_filterTreeViewCache.Nodes.Add((TreeNode)nodeMesh.Clone());
            }
            // Solid
            TreeNode nodeSolid =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.Solid));
            nodeSolid.Tag = ParentNodeType.Solid;
            List<Civil3DObject> listSolidChild = _collector.CollectEntities(ParentNodeType.Solid, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodeSolid, listSolidChild);
            if (nodeSolid.Nodes.Count > 0)
            {
                m_treeObjects.Nodes.Add(nodeSolid);// Add node to cache
                m_filterTreeViewCache.Nodes.Add((TreeNode)nodeSolid.Clone());
            }

            // Block reference
            TreeNode nodeBlockReference =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.BlockReference));
            nodeBlockReference.Tag = ParentNodeType.BlockReference;
            List<Civil3DObject> listBlockReferenceChild = _collector.CollectEntities(ParentNodeType.BlockReference, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodeBlockReference, listBlockReferenceChild);
            if (nodeBlockReference.Nodes.Count > 0)
            {
                m_treeObjects.Nodes.Add(nodeBlockReference);
                m_filterTreeViewCache.Nodes.Add((TreeNode)nodeBlockReference.Clone());
            }
            // Alignment multiple view block reference
            TreeNode nodeAlignmentMultiViewBlockReference =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.MultiViewBlockReference));
            nodeAlignmentMultiViewBlockReference.Tag = ParentNodeType.MultiViewBlockReference;
            List<Civil3DObject> listAlignmentMultiViewBlockReferenceChild = _collector.CollectEntities(ParentNodeType.MultiViewBlockReference, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodeAlignmentMultiViewBlockReference, listAlignmentMultiViewBlockReferenceChild);
            if (nodeAlignmentMultiViewBlockReference.Nodes.Count > 0)
            {
                m_treeObjects.Nodes.Add(nodeAlignmentMultiViewBlockReference);
                // Add node to cache
                m_filterTreeViewCache.Nodes.Add((TreeNode)nodeAlignmentMultiViewBlockReference.Clone());
            }
            // Corridor extrude surface
            TreeNode nodeCorridorExtrudeSurface =
                new TreeNode(EnumUtils.GetDisplayName(ParentNodeType.ExtrudedSurface));
            nodeCorridorExtrudeSurface.Tag = ParentNodeType.ExtrudedSurface;
            List<Civil3DObject> listCorridorExtrudeSurfaceChild = _collector.CollectEntities(ParentNodeType.ExtrudedSurface, m_bIsRemoveDataShortCut);
            AddTreeNodes(nodeCorridorExtrudeSurface, listCorridorExtrudeSurfaceChild);
            if (nodeCorridorExtrudeSurface.Nodes.Count > 0)
            {
                m_treeObjects.Nodes.Add(nodeCorridorExtrudeSurface);
                m_filterTreeViewCache.Nodes.Add((TreeNode)nodeCorridorExtrudeSurface.Clone());
            }

            m_treeObjects.ExpandAll();
            m_treeObjects.SelectedNode = null;
            // Index 0 is always the Alignment parent, which is added unconditionally, so this
            // scrolls the tree to its top.
            m_treeObjects.Nodes[0].EnsureVisible();
            // Shows the count of any Selection passed in through SelectedObjects before the user
            // changes anything.
            ShowSelectedObjectsCount();
        }

        /// <summary>
        /// Close is also the form's AcceptButton, so pressing Enter takes this path too.
        /// </summary>
        private void OnClose_Click(object sender, EventArgs e)
        {
            // The selection keeps its entries and is updated from the nodes currently in the tree
            // before the dialog returns OK.
            InitSelectionCache(false);
            // Only the roots of the visible tree are walked, so objects hidden by a search filter
            // are not rewritten and keep their earlier selection state.
            GetAllSelectedObjects();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void OnCollapseAll_Click(object sender, EventArgs e)
        {
            m_treeObjects.CollapseAll();
        }

        private void OnExpandAll_Click(object sender, EventArgs e)
        {
            m_treeObjects.ExpandAll();
        }

        /// <summary>
        /// Toggles every node on its own, parents included: a checked corridor with an unchecked
        /// surface becomes an unchecked corridor with a checked surface. The selection is then
        /// cleared and rebuilt from the tree.
        /// </summary>
        private void OnInvertSelectAll_Click(object sender, EventArgs e)
        {
            m_bChangingProgrammatically = true;
            CheckAllNodes(m_treeObjects.Nodes, null);
            m_bChangingProgrammatically = false;
            // Clearing and then rebuilding from m_treeObjects means that only objects present in
            // the current, possibly filtered, tree end up selected.
            InitSelectionCache(true);
            GetAllSelectedObjects();
            ShowSelectedObjectsCount();
        }

        private void OnSelectAll_Click(object sender, EventArgs e)
        {
            // The flag keeps OnAfterCheck from running once per node while every node is changed.
            m_bChangingProgrammatically = true;
            CheckAllNodes(m_treeObjects.Nodes, true);
            m_bChangingProgrammatically = false;
            InitSelectionCache(true);
            GetAllSelectedObjects();
            ShowSelectedObjectsCount();
        }

        private void OnSelectNone_Click(object sender, EventArgs e)
        {
            m_bChangingProgrammatically = true;
            CheckAllNodes(m_treeObjects.Nodes, false);
            m_bChangingProgrammatically = false;
            // No rebuild is needed here: with every node unchecked, the cleared selection already
            // matches the tree.
            InitSelectionCache(true);
            ShowSelectedObjectsCount();
        }

        /// <summary>
        /// Handles user clicks, and also the checks set by CheckedNodeAfterSelectObjectFromPrompt,
        /// because those change attached nodes while the flag is off.
        /// </summary>
        private void OnAfterCheck(object sender, TreeViewEventArgs e)
        {
            if (m_bChangingProgrammatically)
                return;

            TreeNode node = e.Node;
            if (node == null)
                return;

            // Set state all children, sub and unsub
            SetStateForNode(node, isFirst: true);
            // Only the clicked node's subtree is written to the selection. Ancestors checked by
            // SetParentsChecked are not written, although a checked corridor sub-object still
            // selects its corridor inside GetSelectedObjects.
            InitSelectionCache(false);
            GetSelectedObjects(node);
            ShowSelectedObjectsCount();
        }

        /// <summary>
        /// Rebuilds the visible tree from the cache on every text change. Matching upper-cases both
        /// sides and uses Contains on the node text, so "ali" matches "Alignment - 1". An empty box
        /// shows everything, and categories with no match stay as empty nodes.
        /// </summary>
        private void OnSearchObject_TextChanged(object sender, EventArgs e)
        {
            string text = m_txtSearchObject.Text.ToUpper();
            // BeginUpdate and EndUpdate stop the tree redrawing while it is cleared and refilled.
            m_treeObjects.BeginUpdate();
            m_treeObjects.Nodes.Clear();
            foreach (TreeNode parentNode in m_filterTreeViewCache.Nodes)
            {
                // The new root gets text only; its Tag stays null, so GetSelectedObjects and
                // SetStateForNode treat it as a plain container.
                TreeNode treeNode = new TreeNode(parentNode.Text);
                m_treeObjects.Nodes.Add(treeNode);
                AddFilterTreeNode(treeNode, parentNode, text);
            }
            m_treeObjects.ExpandAll();
            m_treeObjects.EndUpdate();
        }

        /// <summary>
        /// Hides the dialog so the user can pick objects in the drawing, then checks each node
        /// whose handle matches a picked object. Checking attached nodes with
        /// m_bChangingProgrammatically false raises AfterCheck, so OnAfterCheck propagates each
        /// check and records it in m_Selection. The dialog is shown again whether the pick
        /// succeeded or was cancelled.
        /// </summary>
        private void m_btnSelectObjects_Click(object sender, EventArgs e)
        {
            this.Hide();
            // Force focus to acad window, just for case when the mouse is first entering window.
            Application.MainWindow.Focus();
            Document currentDoc = Application.DocumentManager.MdiActiveDocument;
            using (ITransactionProxy tsProxy =
                   _application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                // GetSelection is interactive; a cancel leaves a Status other than OK, and then
                // nothing is checked.
                var promptSelectionResult = currentDoc.Editor.GetSelection();
                if (promptSelectionResult.Status == PromptStatus.OK)
                {
                    foreach (SelectedObject obj in promptSelectionResult.Value)
                    {
                        if (obj != null)
                        {
                            // The object is opened only to read its handle, which is compared with
                            // the handles held in node tags.
                            IDBObjectProxy objProxy = tsProxy.GetObjectForRead(new ObjectIdProxy(obj.ObjectId));
                            if (objProxy != null)
                            {
                                // Every root is searched and the search continues after a match,
                                // so each node carrying the handle is checked, not just the first
                                // one found.
                                foreach (TreeNode node in m_treeObjects.Nodes)
                                {
                                    CheckedNodeAfterSelectObjectFromPrompt(node, objProxy.Handle.Value);
                                }
                            }
                        }
                    }
                    // Commits only on OK; on any other status the transaction, used only for
                    // reading, is disposed without a commit.
                    tsProxy.Commit();
                }
                this.Show();
                this.Focus();
            }
        }

        /// <summary>
        /// Adds one child per corridor surface, labelled with its name and tagged with the surface
        /// handle as a long; a long tag under a Surfaces node is how GetSelectedObjects and
        /// ApplySelectionChecks recognise a surface. m_Selection must already be non-null, which
        /// AddTreeNodes ensures. The transaction is only read from and never committed.
        /// </summary>
        private void AddCorridorSurfaces(TreeNode parent, IObjectIdProxy corridorId)
        {
            using (ITransactionProxy tsProxy =
                   _application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                Corridor corridor =
                    (tsProxy.GetObjectForRead(corridorId) as DBObjectProxy).BackingDBObject as Autodesk.Civil.DatabaseServices.Corridor;
                CorridorSelection corridorSelection = m_Selection.EnsureCorridorSelection(corridor.Id.Handle.Value);
                foreach (CorridorSurface item in corridor.CorridorSurfaces)
                {
                    TreeNode trChild = new TreeNode(item.Name);
                    // The check state comes from the corridor's existing sub-selection, so a
                    // preset SelectedObjects is reflected in the tree.
                    trChild.Checked = corridorSelection.Surfaces.Contains(item.SurfaceId.Handle.Value);
                    parent.Nodes.Add(trChild);
                    trChild.Tag = item.SurfaceId.Handle.Value;
                }
            }
        }
        /// <summary>
        /// Same pattern as AddCorridorSurfaces, but each child is tagged with the feature-line code
        /// name as a string; elsewhere a string tag is what marks a node as a feature line.
        /// </summary>
        private void AddCorridorFeatureLineCodes(TreeNode parent, IObjectIdProxy corridorId)
        {
            using (ITransactionProxy tsProxy =
                   _application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                Corridor corridor =
                    (tsProxy.GetObjectForRead(corridorId) as DBObjectProxy).BackingDBObject as Autodesk.Civil.DatabaseServices.Corridor;
                var featureLines = corridor.FeatureLineCodeInfos;
                CorridorSelection corridorSelection = m_Selection.EnsureCorridorSelection(corridor.Id.Handle.Value);
                foreach (var item in featureLines)
                {
                    TreeNode trChild = new TreeNode(item.CodeName);
                    trChild.Checked = corridorSelection.FeatureLineCodes.Contains(item.CodeName);
                    parent.Nodes.Add(trChild);
                    trChild.Tag = item.CodeName;
                }
            }
        }

        /// <summary>
        /// Decides whether a solid belongs to a corridor from its attached property sets. It looks
        /// in each set for a property definition named CorridorName and returns true at the first
        /// value whose text equals the corridor name; for a corridor named Road1, a value of Road1
        /// matches and road1 does not. A solid with no sets, or without that property, gives false.
        /// solidId.GetObject relies on the caller's open transaction.
        /// </summary>
        private Boolean IsCorridorSolid(TransactionProxy tsProxy, ObjectId solidId, string corridorName)
        {
            foreach (ObjectId id in PropertyDataServices.GetPropertySets(solidId.GetObject(OpenMode.ForRead)))
            {
                PropertySet set = tsProxy.BackingTransaction.GetObject(id, OpenMode.ForRead, false, false) as PropertySet;
                PropertySetDefinition def =
                    tsProxy.BackingTransaction.GetObject(set.PropertySetDefinition, OpenMode.ForRead) as PropertySetDefinition;
                foreach (PropertyDefinition pdef in def.Definitions)
                {
                    if (pdef.Name == "CorridorName")
                    {
                        // The value is read by property id, which is looked up from the definition
                        // name.
                        int propertyId = set.PropertyNameToId(pdef.Name);

                        object propertyValue = set.GetAt(propertyId);
                        if (propertyValue != null && propertyValue.ToString() == corridorName)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Scans every solid and body that SelectAll returns each time it is called, so with N
        /// corridors each such entity is tested N times. A matching solid gets a child labelled
        /// with its layer name followed directly by its handle number, for example layer C-SOLID
        /// and handle value 4660 give C-SOLID4660, and is tagged with the handle as a long.
        /// </summary>
        private void AddCorridorSolids(TreeNode parent, IObjectIdProxy corridorId)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            using (ITransactionProxy tsProxy =
                   _application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                var corridor =
                    (tsProxy.GetObjectForRead(corridorId) as DBObjectProxy).BackingDBObject as Autodesk.Civil.DatabaseServices.Corridor;
                var corridorSelection = m_Selection.EnsureCorridorSelection(corridor.Id.Handle.Value);
                Editor ed = acDoc.Editor;
                ObjectIdCollection idCol = null;
                // DXF group code 0 filters on entity type, and the comma-separated value matches
                // either 3DSOLID or BODY entities.
                TypedValue v = new TypedValue(0, "3DSOLID,BODY");
                SelectionFilter filter = new SelectionFilter(new TypedValue[] { v });
                // If nothing matches, Status is not OK and no solid nodes are added.
                PromptSelectionResult res = ed.SelectAll(filter);
                if (res.Status == PromptStatus.OK)
                {
                    idCol = new ObjectIdCollection(res.Value.GetObjectIds());
                    if (idCol != null)
                    {
                        foreach (ObjectId id in idCol)
                        {
                            if (IsCorridorSolid(tsProxy as TransactionProxy, id, corridor.Name))
                            {
                                TreeNode trChild = new TreeNode(string.Format("{0}{1}",
                                                                              (((id.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity).Layer)), id.Handle.Value) ?? "");
                                trChild.Checked = corridorSelection.Solids.Contains(id.Handle.Value);
                                parent.Nodes.Add(trChild);
                                trChild.Tag = id.Handle.Value;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one child per object, sorted by Name, tagged with the Civil3DObject and checked
        /// when its handle is already in m_Selection. A null list adds nothing, which keeps the
        /// Alignment parent free of direct objects. parentNode.Tag must be a ParentNodeType,
        /// because it is cast to decide whether corridor sub-nodes are needed.
        /// </summary>
        private void AddTreeNodes(TreeNode parentNode, List<Civil3DObject> listObj)
        {
            if (listObj == null)
                return;

            foreach (Civil3DObject obj in listObj.OrderBy(x => x.Name))
            {
                TreeNode node = parentNode.Nodes.Add(obj.Name);
                node.Tag = obj;

                long id = obj.Id.Handle.Value;
                node.Checked = (m_Selection != null && m_Selection.SelectedObjects.Contains(id));

                if ((ParentNodeType)parentNode.Tag == ParentNodeType.Corridor)
                {
                    // Creates m_Selection if needed, because the AddCorridor methods look up the
                    // corridor's sub-selection on it.
                    InitSelectionCache(false);
                    var corridorSelection = m_Selection.CorridorSelections.ContainsKey(obj.Id.Handle.Value) ?
                                                    m_Selection.CorridorSelections[obj.Id.Handle.Value] : null;

                    // Each corridor gets three category nodes in this order: feature lines,
                    // surfaces, solids. A category starts checked when the corridor's prior
                    // sub-selection has at least one entry of that kind; for example, two selected
                    // surfaces check the Surfaces node.
                    TreeNode featureLines = new TreeNode(Properties.Resources.CorridorFeatureLines);
                    featureLines.Tag = ParentNodeType.CorridorFeatureLines;
                    featureLines.Checked = (corridorSelection != null) && (corridorSelection.FeatureLineCodes.Count > 0);
                    node.Nodes.Add(featureLines);
                    AddCorridorFeatureLineCodes(featureLines, obj.Id);

                    TreeNode srf = new TreeNode(Properties.Resources.CorridorSurfaces);
                    srf.Tag = ParentNodeType.CorridorSurfaces;
                    srf.Checked = (corridorSelection != null) && (corridorSelection.Surfaces.Count > 0);
                    node.Nodes.Add(srf);

                    AddCorridorSurfaces(srf, obj.Id);

                    TreeNode solids = new TreeNode(Properties.Resources.CorridorSolids);
                    solids.Tag = ParentNodeType.CorridorSolids;
                    solids.Checked = (corridorSelection != null) && (corridorSelection.Solids.Count > 0);
                    node.Nodes.Add(solids);

                    AddCorridorSolids(solids, obj.Id);
                }
            }
        }

        /// <summary>
        /// Writes the check state of node and all its descendants into m_Selection, which must be
        /// non-null, choosing what to do by Tag type. Object nodes switch their handle on or off.
        /// Sub-object nodes, tagged with a long or a string, sit two levels below their corridor
        /// node, so Parent.Parent gives the corridor; they update its sub-selection and, when
        /// checked, also select the corridor. Unchecking a sub-object or a category never deselects
        /// the corridor.
        /// </summary>
        private void GetSelectedObjects(TreeNode node)
        {
            Civil3DObject civil3DObject = node.Tag as Civil3DObject;
            if (civil3DObject != null) // Civil3D object
            {
                m_Selection.SelectObject(civil3DObject.Id.Handle.Value, node.Checked);
            }
            else if (node.Tag is long || node.Tag is string)// Corridor sub-objects (surface, solid, featureline)
            {
                long corridorId = (node.Parent.Parent.Tag as Civil3DObject).Id.Handle.Value;
                var corridorSelection = m_Selection.EnsureCorridorSelection(corridorId);

                if (node.Tag is string) // featureline (string type)
                {
                    corridorSelection.SelectFeatureLine(node.Tag as string, node.Checked);
                }
                else if (node.Tag is long) // surface/solid id (long type)
                {
                    // Both surfaces and solids are tagged with a long, so the parent category's
                    // tag tells them apart.
                    if (IsCorridorOptionNode(node.Parent, ParentNodeType.CorridorSurfaces))
                    {
                        corridorSelection.SelectSurface((long)(node.Tag), node.Checked);
                    }
                    else if (IsCorridorOptionNode(node.Parent, ParentNodeType.CorridorSolids))
                    {
                        corridorSelection.SelectSolid((long)(node.Tag), node.Checked);
                    }
                }

                if (node.Checked)
                {
                    m_Selection.SelectObject(corridorId, true);
                }
            }
            else if (node.Tag is ParentNodeType)// Corridor option node (solid, surface, featureline)
            {
                // Only corridor category nodes are handled here; other ParentNodeType nodes, such
                // as top-level categories, just pass through to their children.
                if (IsCorridorOptionNode(node))
                {
                    long corridorId = (node.Parent.Tag as Civil3DObject).Id.Handle.Value;
                    if (node.Checked)
                    {
                        m_Selection.SelectObject(corridorId, true);
                    }
                }
            }

            // Children are processed after the node itself, so any checked sub-object leaves its
            // corridor selected whatever the corridor node's own box shows.
            foreach (TreeNode child in node.Nodes)
            {
                GetSelectedObjects(child);
            }
        }

        /// <summary>
        /// Applies GetSelectedObjects to every root of the visible tree; nodes removed by a search
        /// filter are not visited.
        /// </summary>
        private void GetAllSelectedObjects()
        {
            foreach (TreeNode node in this.m_treeObjects.Nodes)
            {
                GetSelectedObjects(node);
            }
        }

        /// <summary>
        /// Copies the part of baseNode's subtree that matches filterText under root. Object nodes
        /// are cloned whole, corridor sub-nodes included, when the filter is empty or their
        /// upper-cased text contains it. Any other node is recreated as a tag-less node with the
        /// same text and searched recursively. filterText must already be upper case.
        /// </summary>
        private void AddFilterTreeNode(TreeNode root, TreeNode baseNode, string filterText)
        {
            if (baseNode != null)
            {
                foreach (TreeNode node in baseNode.Nodes)
                {
                    var obj = node.Tag as Civil3DObject;
                    if (obj != null)
                    {
                        if (String.IsNullOrEmpty(filterText) || (!String.IsNullOrEmpty(filterText) &&
                            node.Text.ToUpper().Contains(filterText)))
                        {
                            TreeNode clone = (TreeNode)node.Clone();
                            // Check states are taken from m_Selection before the clone joins the tree.
                            if (m_Selection != null)
                            {
                                // Clones keep the check states from load time, so the checks are
                                // reapplied from the current selection.
                                ApplySelectionChecks(clone, null);
                            }
                            root.Nodes.Add(clone);
                        }
                    }
                    else
                    {
                        TreeNode child = new TreeNode(node.Text);
                        root.Nodes.Add(child);
                        AddFilterTreeNode(child, node, filterText);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the check boxes of a subtree from m_Selection, which must be non-null. The corridor
        /// sub-selection found at an object node is passed down, so the feature-line, surface and
        /// solid nodes and their categories are checked from it. When the object has no
        /// CorridorSelections entry it is null and those nodes come out unchecked. A category is
        /// checked when its kind has at least one entry.
        /// </summary>
        private void ApplySelectionChecks(TreeNode node, CorridorSelection corridorSelection)
        {
            var obj = node.Tag as Civil3DObject;
            if (obj != null)
            {
                long id = obj.Id.Handle.Value;
                node.Checked = m_Selection.SelectedObjects.Contains(id);
                // Resets the carried sub-selection at every object node, so one corridor's entries
                // never reach another corridor's nodes.
                corridorSelection = m_Selection.CorridorSelections.ContainsKey(id) ?
                                        m_Selection.CorridorSelections[id] : null;
            }
            else if (node.Tag is string)
            {
                node.Checked = corridorSelection != null && corridorSelection.FeatureLineCodes.Contains((string)node.Tag);
            }
            else if (node.Tag is long)
            {
                if (IsCorridorOptionNode(node.Parent, ParentNodeType.CorridorSurfaces))
                    node.Checked = corridorSelection != null && corridorSelection.Surfaces.Contains((long)node.Tag);
                else if (IsCorridorOptionNode(node.Parent, ParentNodeType.CorridorSolids))
                    node.Checked = corridorSelection != null && corridorSelection.Solids.Contains((long)node.Tag);
            }
            else if (IsCorridorOptionNode(node, ParentNodeType.CorridorFeatureLines))
            {
                node.Checked = corridorSelection != null && corridorSelection.FeatureLineCodes.Count > 0;
            }
            else if (IsCorridorOptionNode(node, ParentNodeType.CorridorSurfaces))
            {
                node.Checked = corridorSelection != null && corridorSelection.Surfaces.Count > 0;
            }
            else if (IsCorridorOptionNode(node, ParentNodeType.CorridorSolids))
            {
                node.Checked = corridorSelection != null && corridorSelection.Solids.Count > 0;
            }

            foreach (TreeNode child in node.Nodes)
            {
                ApplySelectionChecks(child, corridorSelection);
            }
        }

        /// <summary>
        /// Since the tree is built on Load rather than in the constructor, a SelectedObjects value
        /// set after construction still decides the initial checks.
        /// </summary>
        private void SelectFilterC3DObjectsForm_Load(object sender, EventArgs e)
        {
            LoadCivil3DEntities();
        }

        /// <summary>
        /// Checks every ancestor up to the root. It runs only inside SetStateForNode while
        /// m_bChangingProgrammatically is true, so these changes raise no further handling and
        /// siblings keep their state. For example, checking one corridor surface checks the
        /// Surfaces node, the corridor and the Corridor category.
        /// </summary>
        private void SetParentsChecked(TreeNode n)
        {
            TreeNode current = n;
            while (current.Parent != null)
            {
                current.Parent.Checked = true;
                current = current.Parent;
            }
        }

        /// <summary>
        /// Copies node's check state to every descendant, depth first, and when a node ends up
        /// checked it also checks its ancestors if it is an object, a sub-object or a corridor
        /// category. The outermost call, with isFirst, owns the suppression flag for the whole
        /// recursion. Since each checked descendant checks its own ancestors, checking an alignment
        /// sub-category that has objects checks the Alignment parent too, while checking an empty
        /// one does not.
        /// </summary>
        private void SetStateForNode(TreeNode node, bool isFirst = false)
        {
            if (isFirst)
            {
                m_bChangingProgrammatically = true;
            }

            foreach (TreeNode child in node.Nodes)
            {
                // This does not re-enter OnAfterCheck because the flag is set; the recursion does
                // the propagation itself.
                child.Checked = node.Checked;
                SetStateForNode(child);
            }
            if (node.Checked)
            {
                if ((node.Tag is Civil3DObject) ||
                    (node.Tag is long) || (node.Tag is string) ||
                    ((node.Tag is ParentNodeType) &&
                        IsCorridorOptionNode(node)))
                {
                    SetParentsChecked(node);
                }
            }

            if (isFirst)
            {
                m_bChangingProgrammatically = false;
            }
        }

        /// <summary>
        /// Depth-first search for nodes whose tag matches handleId, either through a
        /// Civil3DObject's handle or through a long sub-object handle. A matched node is checked
        /// and its own subtree is not searched further; string-tagged feature-line nodes never
        /// match.
        /// </summary>
        private void CheckedNodeAfterSelectObjectFromPrompt(TreeNode node, Int64 handleId)
        {
            if (node == null)
                return;

            var civil3DObject = node.Tag as Civil3DObject;
            if ((civil3DObject != null) && civil3DObject.Id.Handle.Value == handleId)
            {
                node.Checked = true;
                return;
            }

            var id = node.Tag;
            if (id is long)
            {
                long iId = (long)id;
                if (iId == handleId)
                {
                    node.Checked = true;
                    return;
                }
            }

            foreach (TreeNode child in node.Nodes)
            {
                CheckedNodeAfterSelectObjectFromPrompt(child, handleId);
            }
        }

        /// <summary>
        /// Shows the count on the select-objects button: three selected entries give the
        /// SelectedObjectsCount text formatted with 3, while zero entries or no Selection show the
        /// plain button name.
        /// </summary>
        private void ShowSelectedObjectsCount()
        {
            if (m_Selection != null && m_Selection.Count() > 0)
            {
                m_btnSelectedObjects.Text = string.Format(Civil3DConnect.Properties.Resources.SelectedObjectsCount, m_Selection.Count());
            }
            else
            {
                m_btnSelectedObjects.Text = Civil3DConnect.Properties.Resources.SelectedObjectsButtonName;
            }
        }

        /// <summary>
        /// Creates m_Selection when it is null, whatever clear says; clear only empties an existing
        /// Selection. With clear set and a null field the result is a new Selection; with an
        /// existing one, Clear runs on that same instance, which a caller holding the
        /// SelectedObjects reference also sees.
        /// </summary>
        private void InitSelectionCache(Boolean clear)
        {
            if (m_Selection == null)
            {
                m_Selection = new Selection();
            }
            else if (clear)
            {
                m_Selection.Clear();
            }
        }

        /// <summary>
        /// Sets every node in the collection and all its descendants, each node before its
        /// children. True or false forces that state, and null toggles each node on its own.
        /// Callers set m_bChangingProgrammatically around it, because each change on an attached
        /// node would otherwise reach OnAfterCheck.
        /// </summary>
        private void CheckAllNodes(TreeNodeCollection nodes, bool? check)
        {
            foreach (TreeNode tn in nodes)
            {
                if (check.HasValue)
                {
                    tn.Checked = check.Value;
                }
                else
                {
                    tn.Checked = !tn.Checked;
                }
                CheckAllNodes(tn.Nodes, check);
            }
        }

        /// <summary>
        /// Reports whether node is a corridor category. With ntype it compares the tag with that
        /// type; without it, it accepts the Solids, FeatureLines and Surfaces categories. A null
        /// tag gives false, and the tag is cast directly, so callers pass only nodes whose tag is
        /// null or a ParentNodeType.
        /// </summary>
        private bool IsCorridorOptionNode(TreeNode node, ParentNodeType? ntype = null)
        {
            if (node.Tag == null)
                return false;

            ParentNodeType parentNodeType = (ParentNodeType)node.Tag;
            if (ntype != null)
            {
                return (parentNodeType == ntype.Value);
            }
            return (parentNodeType == ParentNodeType.CorridorSolids ||
                parentNodeType == ParentNodeType.CorridorFeatureLines ||
                parentNodeType == ParentNodeType.CorridorSurfaces);
        }

        /// <summary>
        /// Sets the check state of the direct children only; grandchildren keep their state, and
        /// the suppression flag is not set here.
        /// </summary>
        private void SelectCorridorOption(TreeNode node, bool select)
        {
            foreach (TreeNode childNode in node.Nodes)
            {
                childNode.Checked = select;
            }
        }
    }
}
