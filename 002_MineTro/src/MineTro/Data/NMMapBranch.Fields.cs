using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml.Serialization;
using MineTro.Data.Collections;
using MineTro.Data.Graphics;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;

namespace MineTro.Data
{
    /// <summary>
    /// The state of a branch that the other parts of the class work on.
    /// </summary>
    public partial class NMMapBranch : NMBase, ICommonDataObject, IUndoSource, IXmlSerializable
    {
        private static readonly NMEventKey OnBranchAddedEvent;
        private static readonly NMEventKey BranchRemovedEvent;
        private static readonly NMEventKey GraphicAddedEvent;
        private static readonly NMEventKey GraphicRemovedEvent;
        private static readonly NMEventKey BranchTypeChangedEvent;
        private static readonly List<Type> supportedGraphicTypes;

        private CommonDataObjectCollection<NMMapBranch> _children;
        private CommonDataObjectCollection<NMGraphic> _attachedGraphics;
        private UndoAbleList<NMEnclosedGraphic> _enclosedGraphics;
        private UndoAbleList<OutlineFormat> _childrenOutlineNumberFormatOverride;
        private CommonDataObjectCollection<NMHyperlink> _hyperlinks;
        private CommonDataObjectCollection<NMAttachedText> _branchNotes;
        private UndoAbleList<string> _resourcesAllocated;

        private NMMap _map;
        private NMMapBranch _parent;
        private NMGraphic _mainGraphic;
        private NMImage _enclosedImage;
        private NMTextArea _enclosedTextArea;
        private NMConnectionGraphic _connectionGraphic;
        private NMBoundary _boundary;
        private NMLayoutEngine _layoutEngine;
        private BoundarySettings _boundarySettings;

        private ConnectionSide _chidrenConnectSide = ConnectionSide.NoOverride;
        private int _branchNumber;
        private float _textMaxWidth;
        private bool _textMaxWidthSet;
        private bool _childrenHidden;
        private int _currentDisplay;
        private bool _expandedInOutlineView = true;
        private bool _hasBoundary;
        private bool _hideChildrenOutlineNumbers;
        private bool _resetChildrenOutlineNumbers;
        private bool _showCheckBox;
        private CheckState _checkBoxState = CheckState.Unchecked;
        private CheckState _automaticCheckboxState = CheckState.Unchecked;
        private bool _checkBoxStateRefreshing;
        private int _priority;
        private DateTime _startDate = DateTime.MinValue;
        private DateTime _endDate = DateTime.MinValue;
        private EnclosedImageLayoutMode _enclosedImageLayoutMode = EnclosedImageLayoutMode.Auto;
        private float _duration;
        private bool _isLoading;
        private string _outlineNumber;

        private int isMovingGraphics;
        private float previousEnclosedGraphicsWidth;
        private float previousSuffixImagesWidth;
        private GraphicsPath _cachedBoundaryPath;
        private bool _invalidatingTree;

        private EventHandler<GenericEventArgs<bool>> iz;
        private EventHandler<GenericEventArgs<float>> ja;
        private EventHandler<GenericEventArgs<bool>> jb;
        private EventHandler<GenericEventArgs<int>> jc;
        private EventHandler<GenericEventArgs<TextRelativePosition>> jd;
        private EventHandler<GenericEventArgs<bool>> je;
        private EventHandler<GenericEventArgs<bool>> jf;
        private EventHandler<GenericEventArgs<bool>> jg;
        private EventHandler<GenericEventArgs<bool>> jh;
        private EventHandler<GenericEventArgs<bool>> ji;
        private EventHandler<GenericEventArgs<CheckState>> jj;
        private EventHandler<GenericEventArgs<int>> jk;
        private EventHandler<GenericEventArgs<DateTime>> jl;
        private EventHandler<GenericEventArgs<DateTime>> jm;
        private EventHandler<GenericEventArgs<float>> jn;
        private EventHandler<GenericEventArgs<EnclosedImageLayoutMode>> jo;
        private EventHandler<GenericEventArgs<float>> jp;
        private EventHandler<GenericEventArgs<ResourcesDurationUnit>> jq;
        private EventHandler<GenericEventArgs<NMGraphic>> jr;
        private EventHandler<GenericEventArgs<NMImage>> js;

        /// <summary>
        /// A new map whose root is a copy of this branch with its subtree and resources, made as
        /// NMMapsDoc.AddDefaultMap makes a map: the root centred on a page-sized canvas, then the
        /// canvas updated.
        /// </summary>
        public NMMap MapFromBranch()
        {
            NMMap map = new NMMap();
            map.CanvasSize = map.GetPageSize();
            NMMapBranch root = Clone();
            root.BranchLocation = new PointF(map.CanvasSize.Width / 2f - root.BranchSize.Width / 2f, map.CanvasSize.Height / 2f - root.BranchSize.Height / 2f);
            map.Root = root;
            root.AdoptLocalResources();
            map.UpdateCanvas();
            return map;
        }
    }
}
