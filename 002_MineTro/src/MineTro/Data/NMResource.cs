/*
 * Holds one resource's name, role, cost and working-time settings as undoable, change-notifying
 * properties, and reads and writes them as XML. Each property setter returns early on an unchanged
 * value; otherwise, inside one undo group, it sets IsDirty, records an action that restores the
 * old value, stores the new value and raises that property's Changed event. The Get/Set methods
 * only forward to these properties, and ReadXml assigns through the same setters. Undo actions go
 * to the UndoManager of whatever UndoTarget is assigned. Identifiers are picked at random in the
 * constructor and kept distinct through a static list shared by every instance under a lock.
 */
namespace MineTro.Data {
	using System;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.XPath;
	using System.Xml.Serialization;
	using System.Collections.Generic;
	using MineTro.Data.Utils;
	using MineTro.Utils;


	/// <summary>
	/// ReadXml, WriteXml and GetSchema serve IXmlSerializable; UndoTarget, UndoManager and
	/// FriendlyName serve IUndoSource.
	/// </summary>
	public class NMResource : IXmlSerializable, MineTro.Data.ICommonDataObject, MineTro.Utils.IUndoSource {
		/// <summary>
		/// Gives each new instance an identifier not yet in the shared list and reserves it there.
		/// </summary>
		public NMResource()
		{
			// Random.Next returns a non-negative int, so identifiers are decimal digit strings
			// such as "1804289383".
			Random rnd = new Random();
			string str;
			// The same lock guards the ResourceIdentifier setter, so the check in the loop and the
			// Add happen as one step across threads.
			lock (_identifierList)
			{
				do
				{
					// Draws again until the string is not in the list; a repeat draw just loops
					// once more.
					str = rnd.Next().ToString();
				} while (_identifierList.Contains(str));
				// Reserving the identifier here stops any later constructor from drawing the same
				// string.
				_identifierList.Add(str);
				// Writes the field directly rather than through the property, so construction
				// records no undo action, leaves IsDirty false and raises no
				// ResourceIdentifierChanged.
				_resourceIdentifier = str;
			}
		}

		/// <summary>
		/// Runs the parameterless constructor first, so the identifier already exists when the name
		/// is set.
		/// </summary>
		public NMResource( string resourceName )
			: this()
		{
			// Unlike the identifier, the name goes through the property setter, so a non-null name
			// sets IsDirty to true and raises ResourceNameChanged.
			this.ResourceName = resourceName;
		}

		/// <summary>
		/// The Get methods return the matching property unchanged; they are virtual so a subclass
		/// can change what callers see.
		/// </summary>
		public virtual string GetResourceName()
		{
			return this.ResourceName;
		}
		public virtual string GetResourceIdentifier()
		{
			return this.ResourceIdentifier;
		}
		public virtual string GetShortName()
		{
			return this.ShortName;
		}
		public virtual string GetRole()
		{
			return this.Role;
		}
		public virtual float GetUnitCost()
		{
			return this.UnitCost;
		}
		/// <summary>
		/// Returns the bool flag, not a rate amount; the amount is in UnitCost or OvertimeRate.
		/// </summary>
		public virtual bool GetHourlyRate()
		{
			return this.HourlyRate;
		}
		public virtual float GetOvertimeRate()
		{
			return this.OvertimeRate;
		}
		public virtual int GetAvailableDays()
		{
			return this.AvailableDays;
		}
		public virtual float GetDaysPerWeekAvailable()
		{
			return this.DaysPerWeekAvailable;
		}
		public virtual int GetWorkingHourStart()
		{
			return this.WorkingHourStart;
		}
		public virtual int GetWorkingMinuteStart()
		{
			return this.WorkingMinuteStart;
		}
		public virtual int GetWorkingHourFinish()
		{
			return this.WorkingHourFinish;
		}
		public virtual int GetWorkingMinuteFinish()
		{
			return this.WorkingMinuteFinish;
		}
		public virtual int GetWorkingDownTime()
		{
			return this.WorkingDownTime;
		}
		/// <summary>
		/// Each Set method assigns the property, so it gets the same equality check, undo
		/// recording, dirty marking and event as a direct assignment.
		/// </summary>
		public virtual void SetDaysPerWeekAvailable( float value )
		{
			this.DaysPerWeekAvailable = value;
		}
		public virtual void SetAvailableDays( int value )
		{
			this.AvailableDays = value;
		}
		public virtual void SetHourlyRate( bool value )
		{
			this.HourlyRate = value;
		}
		public virtual void SetOvertimeRate( float value )
		{
			this.OvertimeRate = value;
		}
		public virtual void SetResourceName( string value )
		{
			this.ResourceName = value;
		}
		public virtual void SetShortName( string value )
		{
			this.ShortName = value;
		}
		public virtual void SetRole( string value )
		{
			this.Role = value;
		}
		public virtual void SetUnitCost( float value )
		{
			this.UnitCost = value;
		}
		public virtual void SetWorkingHourStart( int value )
		{
			this.WorkingHourStart = value;
		}
		public virtual void SetWorkingMinuteStart( int value )
		{
			this.WorkingMinuteStart = value;
		}
		public virtual void SetWorkingHourFinish( int value )
		{
			this.WorkingHourFinish = value;
		}
		public virtual void SetWorkingMinuteFinish( int value )
		{
			this.WorkingMinuteFinish = value;
		}
		public virtual void SetWorkingDownTime( int value )
		{
			this.WorkingDownTime = value;
		}

		#region Property: IsDirty
		// Member Variables:
		private bool _isDirty;

		// Events:
		public event System.EventHandler<GenericEventArgs<bool>> IsDirtyChanged;

		// Callbacks
		protected virtual void OnIsDirtyChanged( GenericEventArgs<bool> e )
		{
			// Reading the delegate into a local first means the null check and the call use the
			// same handler list, even if another thread unsubscribes between them.
			var eh = this.IsDirtyChanged;
			if (eh != null)
				eh( this, e );
		}

		// Properties:
		public virtual bool IsDirty
		{
			get { return _isDirty; }
			set
			{
				// IsDirty opens no undo group and does not set itself dirty, so when another
				// setter assigns it inside its own group, the flag change joins that group.
				if (object.Equals( _isDirty, value ))
					return;
				var _tmp_oldValue = _isDirty;
				// Undo calls the setter again with the captured value, so it also raises
				// IsDirtyChanged.
				UndoManager.Add( this, new SimpleAction( () => this.IsDirty = _tmp_oldValue ) );
				_isDirty = value;
				OnIsDirtyChanged( new GenericEventArgs<bool>( value ) );
			}
		}
		#endregion

		#region Property: ResourceIdentifier
		// Member Variables:
		private static List<string> _identifierList = new List<string>();
		/// <summary>
		/// Set once by the constructor and afterwards only through the internal setter, which
		/// ReadXml uses to restore a saved identifier.
		/// </summary>
		private string _resourceIdentifier;

		// Events:
		public event System.EventHandler<GenericEventArgs<string>> ResourceIdentifierChanged;

		// Callbacks
		protected virtual void OnResourceIdentifierChanged( GenericEventArgs<string> e )
		{
			var eh = this.ResourceIdentifierChanged;
			if (eh != null)
				eh( this, e );
		}

		// Properties:
		public virtual string ResourceIdentifier
		{
			get { return _resourceIdentifier; }
			// Internal, so code outside this assembly can read the identifier but not replace it.
			internal set
			{
				if (object.Equals( _resourceIdentifier, value ))
					return;
				// Adds the incoming value to the shared list if absent. A value that is already
				// listed, even one held by another instance, is accepted without complaint. The
				// previous identifier stays in the list, so it remains reserved.
				lock (_identifierList) {
					if (!_identifierList.Contains( value ))
						_identifierList.Add( value );
				}
				// Every action added before the using block ends, including the IsDirty change,
				// belongs to this group and is undone as one step.
				using (UndoManager.BeginGroup( this, String.Format( MsgStr.ChangeX, "ResourceIdentifier" ) )) {
					// Dirty is marked before the value changes, so undoing the group also restores
					// the earlier IsDirty state.
					this.IsDirty = true;
					var _tmp_oldValue = _resourceIdentifier;
					// The old value is copied into a local before the field is overwritten,
					// because the lambda has to restore the value from before this change.
					UndoManager.Add( this, new SimpleAction( () => this.ResourceIdentifier = _tmp_oldValue ) );
					_resourceIdentifier = value;
					// Raised after the field update, so handlers read the new value; any property
					// they change inside this group is undone with it.
					OnResourceIdentifierChanged( new GenericEventArgs<string>( value ) );
				}
			}
		}
		#endregion

		#region Property: ResourceName
		// Member Variables:
		private string _resourceName;

		// Events:
		public event System.EventHandler<GenericEventArgs<string>> ResourceNameChanged;

		// Callbacks
		protected virtual void OnResourceNameChanged( GenericEventArgs<string> e )
		{
			var eh = this.ResourceNameChanged;
			if (eh != null)
				eh( this, e );
		}

		// Properties:
		public virtual string ResourceName
		{
			get { return _resourceName; }
			set
			{
				// object.Equals handles null on either side: assigning null when the name is
				// already null is a no-op, and null replaced by "" counts as a change.
				if (object.Equals( _resourceName, value ))
					return;
				// Uses the same group, dirty, undo and event sequence as ResourceIdentifier,
				// except that nothing is registered in the shared list.
				using (UndoManager.BeginGroup( this, String.Format( MsgStr.ChangeX, "ResourceName" ) )) {
					this.IsDirty = true;
					var _tmp_oldValue = _resourceName;
					UndoManager.Add( this, new SimpleAction( () => this.ResourceName = _tmp_oldValue ) );
					_resourceName = value;
					OnResourceNameChanged( new GenericEventArgs<string>( value ) );
				}
			}
		}
		#endregion

		#region Property: ShortName
		// Member Variables:
		private string _shortName;

		// Events:
		public event System.EventHandler<GenericEventArgs<string>> ShortNameChanged;

		// Callbacks
		protected virtual void OnShortNameChanged( GenericEventArgs<string> e )
		{
			var eh = this.ShortNameChanged;
			if (eh != null)
				eh( this, e );
		}

		// Properties:
		public virtual string ShortName
		{
			get { return _shortName; }
			set
			{
				if (object.Equals( _shortName, value ))
					return;
				using (UndoManager.BeginGroup( this, String.Format( MsgStr.ChangeX, "ShortName" ) )) {
					this.IsDirty = true;
					var _tmp_oldValue = _shortName;
					UndoManager.Add( this, new SimpleAction( () => this.ShortName = _tmp_oldValue ) );
					_shortName = value;
					OnShortNameChanged( new GenericEventArgs<string>( value ) );
				}
			}
		}
		#endregion

		#region Property: HourlyRate
		// Member Variables:
		private bool _hourlyRate;

		// Events:
		public event System.EventHandler<GenericEventArgs<bool>> HourlyRateChanged;

		// Callbacks
		protected virtual void OnHourlyRateChanged( GenericEventArgs<bool> e )
		{
			var eh = this.HourlyRateChanged;
			if (eh != null)
				eh( this, e );
		}

		// Properties:
		public virtual bool HourlyRate
		{
			get { return _hourlyRate; }
			set
			{
				// Boxed bool comparison; assigning the current value records nothing and raises
				// nothing.
				if (object.Equals( _hourlyRate, value ))
					return;
				using (UndoManager.BeginGroup( this, String.Format( MsgStr.ChangeX, "HourlyRate" ) )) {
					this.IsDirty = true;
					var _tmp_oldValue = _hourlyRate;
					UndoManager.Add( this, new SimpleAction( () => this.HourlyRate = _tmp_oldValue ) );
					_hourlyRate = value;
					OnHourlyRateChanged( new GenericEventArgs<bool>( value ) );
				}
			}
		}
		#endregion

		#region Property: UnitCost
		// Member Variables:
		private float _unitCost;

		// Events:
		public event System.EventHandler<GenericEventArgs<float>> UnitCostChanged;

		// Callbacks
		protected virtual void OnUnitCostChanged( GenericEventArgs<float> e )
		{
			var eh = this.UnitCostChanged;
			if (eh != null)
				eh( this, e );
		}

		// Properties:
		public virtual float UnitCost
		{
			get { return _unitCost; }
			set
			{
				// Boxed float comparison through Single.Equals: 2.5f replacing 2.5f is skipped,
				// and NaN replacing NaN also counts as equal and is skipped, while 0.0f and -0.0f
				// also compare equal.
				if (object.Equals( _unitCost, value ))
					return;
				using (UndoManager.BeginGroup( this, String.Format( MsgStr.ChangeX, "UnitCost" ) )) {
					this.IsDirty = true;
					var _tmp_oldValue = _unitCost;
					UndoManager.Add( this, new SimpleAction( () => this.UnitCost = _tmp_oldValue ) );
					_unitCost = value;
					OnUnitCostChanged( new GenericEventArgs<float>( value ) );
				}
			}
		}
		#endregion

		#region Property: OvertimeRate
		// Member Variables:
		private float _overtimeRate;

		// Events:
		public event System.EventHandler<GenericEventArgs<float>> OvertimeRateChanged;

		// Callbacks
		protected virtual void OnOvertimeRateChanged( GenericEventArgs<float> e )
		{
			var eh = this.OvertimeRateChanged;
			if (eh != null)
				eh( this, e );
		}

		// Properties:
		public virtual float OvertimeRate
		{
			get { return _overtimeRate; }
			set
			{
				// Same float comparison as UnitCost, so assigning an identical rate adds no undo
				// step.
				if (object.Equals( _overtimeRate, value ))
					return;
				using (UndoManager.BeginGroup( this, String.Format( MsgStr.ChangeX, "OvertimeRate" ) )) {
					this.IsDirty = true;
					var _tmp_oldValue = _overtimeRate;
					UndoManager.Add( this, new SimpleAction( () => this.OvertimeRate = _tmp_oldValue ) );
					_overtimeRate = value;
					OnOvertimeRateChanged( new GenericEventArgs<float>( value ) );
				}
			}
		}
		#endregion

		#region Property: Role
		// Member Variables:
		private string _role;

		// Events:
		public event System.EventHandler<GenericEventArgs<string>> RoleChanged;

		// Callbacks
		protected virtual void OnRoleChanged( GenericEventArgs<string> e )
		{
			var eh = this.RoleChanged;
			if (eh != null)
				eh( this, e );
		}

		// Properties:
		public virtual string Role
		{
			get { return _role; }
			set
			{
				if (object.Equals( _role, value ))
					return;
				using (UndoManager.BeginGroup( this, String.Format( MsgStr.ChangeX, "Role" ) )) {
					this.IsDirty = true;
					var _tmp_oldValue = _role;
					UndoManager.Add( this, new SimpleAction( () => this.Role = _tmp_oldValue ) );
					_role = value;
					OnRoleChanged( new GenericEventArgs<string>( value ) );
				}
			}
		}
		#endregion

		#region Property: DaysPerWeekAvailable
		// Member Variables:
		private float _daysPerWeekAvailable;

		// Events:
		public event System.EventHandler<GenericEventArgs<float>> DaysPerWeekAvailableChanged;

		// Callbacks
		protected virtual void OnDaysPerWeekAvailableChanged( GenericEventArgs<float> e )
		{
			var eh = this.DaysPerWeekAvailableChanged;
			if (eh != null)
				eh( this, e );
		}

		// Properties:
		public virtual float DaysPerWeekAvailable
		{
			get { return _daysPerWeekAvailable; }
			set
			{
				// A float, so fractional values such as 4.5 are stored as they are; the setter
				// applies no range check.
				if (object.Equals( _daysPerWeekAvailable, value ))
					return;
				using (UndoManager.BeginGroup( this, String.Format( MsgStr.ChangeX, "DaysPerWeekAvailable" ) )) {
					this.IsDirty = true;
					var _tmp_oldValue = _daysPerWeekAvailable;
					UndoManager.Add( this, new SimpleAction( () => this.DaysPerWeekAvailable = _tmp_oldValue ) );
					_daysPerWeekAvailable = value;
					OnDaysPerWeekAvailableChanged( new GenericEventArgs<float>( value ) );
				}
			}
		}
		#endregion

		#region Property: AvailableDays
		// Member Variables:
		private int _availableDays;

		// Events:
		public event System.EventHandler<GenericEventArgs<int>> AvailableDaysChanged;

		// Callbacks
		protected virtual void OnAvailableDaysChanged( GenericEventArgs<int> e )
		{
			var eh = this.AvailableDaysChanged;
			if (eh != null)
				eh( this, e );
		}

		// Properties:
		public virtual int AvailableDays
		{
			get { return _availableDays; }
			set
			{
				// Int comparison; no bounds are enforced, so zero or negative counts are stored as
				// given.
				if (object.Equals( _availableDays, value ))
					return;
				using (UndoManager.BeginGroup( this, String.Format( MsgStr.ChangeX, "AvailableDays" ) )) {
					this.IsDirty = true;
					var _tmp_oldValue = _availableDays;
					UndoManager.Add( this, new SimpleAction( () => this.AvailableDays = _tmp_oldValue ) );
					_availableDays = value;
					OnAvailableDaysChanged( new GenericEventArgs<int>( value ) );
				}
			}
		}
		#endregion

		#region Property: WorkingHourStart
		// Member Variables:
		private int _workingHourStart;

		// Events:
		public event System.EventHandler<GenericEventArgs<int>> WorkingHourStartChanged;

		// Callbacks
		protected virtual void OnWorkingHourStartChanged( GenericEventArgs<int> e )
		{
			var eh = this.WorkingHourStartChanged;
			if (eh != null)
				eh( this, e );
		}

		// Properties:
		public virtual int WorkingHourStart
		{
			get { return _workingHourStart; }
			set
			{
				if (object.Equals( _workingHourStart, value ))
					return;
				// Hour, minute and downtime values are plain ints with no range check; the setters
				// accept 25 or -1 exactly like 9.
				using (UndoManager.BeginGroup( this, String.Format( MsgStr.ChangeX, "WorkingHourStart" ) )) {
					this.IsDirty = true;
					var _tmp_oldValue = _workingHourStart;
					UndoManager.Add( this, new SimpleAction( () => this.WorkingHourStart = _tmp_oldValue ) );
					_workingHourStart = value;
					OnWorkingHourStartChanged( new GenericEventArgs<int>( value ) );
				}
			}
		}
		#endregion

		#region Property: WorkingMinuteStart
		// Member Variables:
		private int _workingMinuteStart;

		// Events:
		public event System.EventHandler<GenericEventArgs<int>> WorkingMinuteStartChanged;

		// Callbacks
		protected virtual void OnWorkingMinuteStartChanged( GenericEventArgs<int> e )
		{
			var eh = this.WorkingMinuteStartChanged;
			if (eh != null)
				eh( this, e );
		}

		// Properties:
		public virtual int WorkingMinuteStart
		{
			get { return _workingMinuteStart; }
			set
			{
				if (object.Equals( _workingMinuteStart, value ))
					return;
				// Stored separately from WorkingHourStart, so each half changes in its own undo
				// group.
				using (UndoManager.BeginGroup( this, String.Format( MsgStr.ChangeX, "WorkingMinuteStart" ) )) {
					this.IsDirty = true;
					var _tmp_oldValue = _workingMinuteStart;
					UndoManager.Add( this, new SimpleAction( () => this.WorkingMinuteStart = _tmp_oldValue ) );
					_workingMinuteStart = value;
					OnWorkingMinuteStartChanged( new GenericEventArgs<int>( value ) );
				}
			}
		}
		#endregion

		#region Property: WorkingHourFinish
		// Member Variables:
		private int _workingHourFinish;

		// Events:
		public event System.EventHandler<GenericEventArgs<int>> WorkingHourFinishChanged;

		// Callbacks
		protected virtual void OnWorkingHourFinishChanged( GenericEventArgs<int> e )
		{
			var eh = this.WorkingHourFinishChanged;
			if (eh != null)
				eh( this, e );
		}

		// Properties:
		public virtual int WorkingHourFinish
		{
			get { return _workingHourFinish; }
			set
			{
				if (object.Equals( _workingHourFinish, value ))
					return;
				// Nothing here compares the finish time with the start time; any combination is
				// accepted.
				using (UndoManager.BeginGroup( this, String.Format( MsgStr.ChangeX, "WorkingHourFinish" ) )) {
					this.IsDirty = true;
					var _tmp_oldValue = _workingHourFinish;
					UndoManager.Add( this, new SimpleAction( () => this.WorkingHourFinish = _tmp_oldValue ) );
					_workingHourFinish = value;
					OnWorkingHourFinishChanged( new GenericEventArgs<int>( value ) );
				}
			}
		}
		#endregion

		#region Property: WorkingMinuteFinish
		// Member Variables:
		private int _workingMinuteFinish;

		// Events:
		public event System.EventHandler<GenericEventArgs<int>> WorkingMinuteFinishChanged;

		// Callbacks
		protected virtual void OnWorkingMinuteFinishChanged( GenericEventArgs<int> e )
		{
			var eh = this.WorkingMinuteFinishChanged;
			if (eh != null)
				eh( this, e );
		}

		// Properties:
		public virtual int WorkingMinuteFinish
		{
			get { return _workingMinuteFinish; }
			set
			{
				if (object.Equals( _workingMinuteFinish, value ))
					return;
				// Like the other working-time fields, it is written out with int.ToString and read
				// back with ValueAsInt.
				using (UndoManager.BeginGroup( this, String.Format( MsgStr.ChangeX, "WorkingMinuteFinish" ) )) {
					this.IsDirty = true;
					var _tmp_oldValue = _workingMinuteFinish;
					UndoManager.Add( this, new SimpleAction( () => this.WorkingMinuteFinish = _tmp_oldValue ) );
					_workingMinuteFinish = value;
					OnWorkingMinuteFinishChanged( new GenericEventArgs<int>( value ) );
				}
			}
		}
		#endregion

		#region Property: WorkingDownTime
		// Member Variables:
		private int _workingDownTime;

		// Events:
		public event System.EventHandler<GenericEventArgs<int>> WorkingDownTimeChanged;

		// Callbacks
		protected virtual void OnWorkingDownTimeChanged( GenericEventArgs<int> e )
		{
			var eh = this.WorkingDownTimeChanged;
			if (eh != null)
				eh( this, e );
		}

		// Properties:
		public virtual int WorkingDownTime
		{
			get { return _workingDownTime; }
			set
			{
				if (object.Equals( _workingDownTime, value ))
					return;
				// Last of the working-time fields; ReadXml and WriteXml also handle it last.
				using (UndoManager.BeginGroup( this, String.Format( MsgStr.ChangeX, "WorkingDownTime" ) )) {
					this.IsDirty = true;
					var _tmp_oldValue = _workingDownTime;
					UndoManager.Add( this, new SimpleAction( () => this.WorkingDownTime = _tmp_oldValue ) );
					_workingDownTime = value;
					OnWorkingDownTimeChanged( new GenericEventArgs<int>( value ) );
				}
			}
		}
		#endregion

		#region IXmlSerializable
		/// <summary>
		/// Returns null, so no inline schema is supplied for this type.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Loads the whole subtree the reader points at into an XPathDocument, then picks out each
		/// field by a path relative to the chosen navigator.
		/// </summary>
		public void ReadXml( XmlReader reader )
		{
			// Building the document consumes the reader's current subtree, so the caller gets the
			// reader back past this element.
			XPathDocument doc = new XPathDocument( reader );
			XPathNavigator nav = doc.CreateNavigator();

			// When WriteXml's own NMResource element sits inside the serializer's wrapper, the
			// paths below are looked up from the outer element instead of the document root.
			XPathNavigator outer = nav.SelectSingleNode( "NMResource" );
			// The double check requires an NMResource child under an NMResource, as in
			// <NMResource><NMResource><resourceName>…, before paths are resolved from the outer
			// element; a single level keeps the root navigator.
			if (outer != null && outer.SelectSingleNode( "NMResource" ) != null)
				nav = outer;

			XPathNavigator node = null;

			// The identifier is read first. An absent element leaves the property as it is, so a
			// document without it keeps the identifier drawn in the constructor.
			node = nav.SelectSingleNode( "NMResource/resourceIdentifier" );
			if (node != null) {
				// Assigning through the setter registers the loaded identifier in the shared list,
				// marks the object dirty and records an undo step if it differs.
				this.ResourceIdentifier = node.Value;
			}
			node = nav.SelectSingleNode( "NMResource/resourceName" );
			if (node != null) {
				this.ResourceName = node.Value;
			}
			node = nav.SelectSingleNode( "NMResource/shortName" );
			if (node != null) {
				this.ShortName = node.Value;
			}
			node = nav.SelectSingleNode( "NMResource/hourlyRate" );
			if (node != null) {
				// The boolean is parsed by the helper from the element's subtree rather than from
				// node.Value.
				this.HourlyRate = NMXmlHelper.ReadBoolean( node.ReadSubtree() );
			}
			node = nav.SelectSingleNode( "NMResource/unitCost" );
			if (node != null) {
				// ValueAsDouble is narrowed to float; text that is not a number throws, and fields
				// after it are then left unread.
				this.UnitCost = (float)node.ValueAsDouble;
			}
			node = nav.SelectSingleNode( "NMResource/overtimeRate" );
			if (node != null) {
				this.OvertimeRate = (float)node.ValueAsDouble;
			}
			node = nav.SelectSingleNode( "NMResource/role" );
			if (node != null) {
				this.Role = node.Value;
			}
			node = nav.SelectSingleNode( "NMResource/daysPerWeekAvailable" );
			if (node != null) {
				this.DaysPerWeekAvailable = (float)node.ValueAsDouble;
			}
			node = nav.SelectSingleNode( "NMResource/availableDays" );
			if (node != null) {
				// ValueAsInt throws on text such as "3.5" or an empty element, which stops the
				// load at this field.
				this.AvailableDays = node.ValueAsInt;
			}
			node = nav.SelectSingleNode( "NMResource/workingHourStart" );
			if (node != null) {
				this.WorkingHourStart = node.ValueAsInt;
			}
			node = nav.SelectSingleNode( "NMResource/workingMinuteStart" );
			if (node != null) {
				this.WorkingMinuteStart = node.ValueAsInt;
			}
			node = nav.SelectSingleNode( "NMResource/workingHourFinish" );
			if (node != null) {
				this.WorkingHourFinish = node.ValueAsInt;
			}
			node = nav.SelectSingleNode( "NMResource/workingMinuteFinish" );
			if (node != null) {
				this.WorkingMinuteFinish = node.ValueAsInt;
			}
			node = nav.SelectSingleNode( "NMResource/workingDownTime" );
			if (node != null) {
				// Each successful assignment goes through a setter, so loading into an existing
				// object marks it dirty and leaves undoable steps for every value that changed.
				this.WorkingDownTime = node.ValueAsInt;
			}
		}

		/// <summary>
		/// Writes one NMResource element whose child names match the paths ReadXml looks up.
		/// </summary>
		public void WriteXml( XmlWriter writer )
		{
			// This element becomes the inner NMResource when the serializer has already opened its
			// own wrapper element.
			writer.WriteStartElement( "NMResource" );

			// Strings, floats and booleans go through the matching helper, so their text is in the
			// form the reader side parses back.
			NMXmlHelper.WriteString( writer, "resourceIdentifier", this.ResourceIdentifier );
			NMXmlHelper.WriteString( writer, "resourceName", this.ResourceName );
			NMXmlHelper.WriteString( writer, "shortName", this.ShortName );
			NMXmlHelper.WriteBoolean( writer, "hourlyRate", this.HourlyRate );
			NMXmlHelper.WriteFloat( writer, "unitCost", this.UnitCost );
			NMXmlHelper.WriteFloat( writer, "overtimeRate", this.OvertimeRate );
			NMXmlHelper.WriteString( writer, "role", this.Role );
			NMXmlHelper.WriteFloat( writer, "daysPerWeekAvailable", this.DaysPerWeekAvailable );
			// Ints are turned into text with ToString and passed to WriteString; ReadXml parses
			// them back with ValueAsInt.
			NMXmlHelper.WriteString( writer, "availableDays", this.AvailableDays.ToString() );
			NMXmlHelper.WriteString( writer, "workingHourStart", this.WorkingHourStart.ToString() );
			NMXmlHelper.WriteString( writer, "workingMinuteStart", this.WorkingMinuteStart.ToString() );
			NMXmlHelper.WriteString( writer, "workingHourFinish", this.WorkingHourFinish.ToString() );
			NMXmlHelper.WriteString( writer, "workingMinuteFinish", this.WorkingMinuteFinish.ToString() );
			NMXmlHelper.WriteString( writer, "workingDownTime", this.WorkingDownTime.ToString() );
			// Closes the element opened at the top, so the writer is left at the same depth as on
			// entry.
			writer.WriteEndElement();
		}
		#endregion

		#region IUndoSource
		/// <summary>
		/// The undo target that this NMResource holds.
		/// </summary>
		private IUndoSource _undoTarget;
		/// <summary>
		/// The undo target that this NMResource holds.
		/// </summary>
		public IUndoSource UndoTarget
		{
			get
			{
				return this._undoTarget;
			}
			set
			{
				this._undoTarget = value;
			}
		}

		/// <summary>
		/// The undo manager is taken from UndoTarget, not held here, so every object that shares a
		/// target records into the same history.
		/// </summary>
		public UndoManager UndoManager
		{
			get
			{
				// With no UndoTarget assigned, this property returns null, and the setters pass
				// that null to their UndoManager calls.
				if (this._undoTarget != null)
					return this._undoTarget.UndoManager;
				return null;
			}
		}

		/// <summary>
		/// The friendly name of this NMResource.
		/// </summary>
		public string FriendlyName
		{
			get
			{
				// Fixed text that does not depend on ResourceName or any other field.
				return "Resource";
			}
		}
		#endregion
	}
}
