using System;
using Android.Graphics;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Measurement;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	public class ConnectorDocumentModel:EndfaceDocumentModel, IConnectorDocumentModel
	{
		#region Constructors		

		public ConnectorDocumentModel(IConnectorTest connectorTest) 
		{
			Source = connectorTest;

			// We want to automatically select the first fiber that has been analyzed. If none have been analyzed then we
			// use the first one.
			if (_cellCount>0 && _connectorTest!=null) {
				int index = 0;
				for(int i=0; i<_connectorTest.FiberStates.Count; i++)
					if (_connectorTest.FiberStates[i]==RibbonConnectorCellState.Pass) { index = i; break; }
				CurrentIndex = index;
			}
		}

		#endregion


		#region Event handlers

		protected override void OnSourceChanged()
		{
			ConnectorTest = Source as IConnectorTest;
		}

		private void OnConnectorTestChanged()
		{
			if (_connectorTest!=null) {
				_columnCount = _connectorTest.ConnectorDefinition.ColumnCount;
				_rowCount = _connectorTest.ConnectorDefinition.RowCount;
				_cellCount = _columnCount * _rowCount;
				_cells = new RibbonConnectorCell[_columnCount, _rowCount];

				int index = 0;
				for (int y = 0; y < _rowCount; y++)
					for (int i = 0; i < _columnCount; i++) {
						var cell = new RibbonConnectorCell();
						cell.Index = index;
						cell.Name = (index+1).ToInvariantString();
						cell.State = _connectorTest.FiberStates[index];
						_cells[i, y] = cell;
						index++;
					}
			} else {
				_columnCount = _rowCount = _cellCount = 0;
				_cells = new RibbonConnectorCell[0, 0];
			}

			CurrentIndex = -1;
		}
		#endregion


		#region Public properties

		/// <summary>
		/// This is the connector test from which this viewmodel derives. It is equivalent to the Source property.
		/// </summary>
		/// <value>The connector test.</value>
		public IConnectorTest ConnectorTest {
			get { return _connectorTest; }
			private set {
				if (_connectorTest!=value) {
					_connectorTest = value;
					NotifyPropertyChanged("ConnectorTest");
					OnConnectorTestChanged();
				}
			}
		}

		/// <summary>
		/// When inspecting a ribbon connector, this property holds a two dimensional array of cells.
		/// </summary>
		/// <value>The cells.</value>
		public IRibbonConnectorCell[,] Cells
		{
			get { 
				IRibbonConnectorCell[,] result = _cells;  // need to convert to interface array with one assignment, not enumeration
				return result; 
			}
		}

		/// <summary>
		/// The currently selected column in ribbon connector terms
		/// </summary>
		/// <value>The current column.</value>
		public int CurrentColumn {
			get { return _currentColumn; }
			private set {
				if (_currentColumn!=value) {
					_currentColumn = value;
					NotifyPropertyChanged("CurrentColumn");
				}
			}
		}

		/// <summary>
		/// The currently selected row in ribbon connector terms
		/// </summary>
		/// <value>The current row.</value>
		public int CurrentRow {
			get { return _currentRow; }
			private set {
				if (_currentRow!=value) {
					_currentRow = value;
					NotifyPropertyChanged("CurrentRow");
				}
			}
		}

		/// <summary>
		/// Sets the current position based on column and row
		/// </summary>
		/// <param name="column">Column.</param>
		/// <param name="row">Row.</param>
		public void SetCurrentPosition(int column, int row)
		{
			if (column>=_columnCount)
				throw new ArgumentOutOfRangeException("column");
			if (row>=_rowCount)
				throw new ArgumentOutOfRangeException("row");

			int index = ToIndex(column, row);

			if (_currentIndex!=index) {
				_currentIndex = index;
				NotifyPropertyChanged("CurrentIndex");
				if (index<0)
					CurrentRow = CurrentColumn = -1;
				else {
					CurrentColumn = column;
					CurrentRow = row;
				}
				
				OnCurrentIndexChanged();
			}
		}

		/// <summary>
		/// Gets or sets the index into the fibers in the connector being viewed.
		/// </summary>
		/// <value>The index.</value>
		public int CurrentIndex
		{
			get { return _currentIndex; }
			set {
				if (value>=_cellCount)
					throw new ArgumentOutOfRangeException("value");

				if (_currentIndex!=value) {
					_currentIndex = Math.Max(-1, value);
					NotifyPropertyChanged("CurrentIndex");
					
					int column, row;
					FromIndex(_currentIndex, out column, out row);
					CurrentColumn = column;
					CurrentRow = row;

					OnCurrentIndexChanged();
				}
			}
		}

		/// <summary>
		/// Indicates, if true, that the current selection is loading.
		/// </summary>
		/// <value><c>true</c> if this instance is loading; otherwise, <c>false</c>.</value>
		public bool IsLoading
		{
			get { return _isLoading;}
			private set {
				if (_isLoading!=value) {
					_isLoading = value;
					NotifyPropertyChanged("IsLoading");
				}
			}
		}
		#endregion
		
		#region Laoding occurs

		/// <summary>
		/// Loads the fiber image for the current index, flagging IsLoading while the fiber is not yet loaded.
		/// </summary>
		private void OnCurrentIndexChanged()
		{
			
			if (0<=_currentIndex && _currentIndex<_cellCount && _connectorTest!=null && _currentIndex<_connectorTest.FiberCount) {
				IsLoading = !_connectorTest.IsFiberLoaded(_currentIndex);
				CurrentFiberImage = _connectorTest.GetFiber(_currentIndex);
				IsLoading = false;
			} else
				CurrentFiberImage = null;
		}

		#endregion


		#region Utility methods

		private int ToIndex(int column, int row)
		{
			if (column<0 || row<0)
				return -1;
			else
				return (_columnCount * row) + column; 
		}

		private void FromIndex(int index, out int column, out int row)
		{
			if (index<0)
				column = row = -1;
			else {
				column = index % _columnCount;
				row = index / _columnCount;
			}
		}
		#endregion


		#region Private members

		private IConnectorTest _connectorTest; 
		private int _columnCount; 
		private int _rowCount;
		private int _cellCount;
		private RibbonConnectorCell[,] _cells;
		private int _currentColumn = -1;
		private int _currentRow = -1;
		private int _currentIndex = -1;
		private bool _isLoading;
		#endregion
	}

	public class RibbonConnectorCell : IRibbonConnectorCell
	{

		#region IRibbonConnectorCell implementation

		public int Index { get; set; }
		public RibbonConnectorCellState State { get; set; }
		public string Name { get; set; }

		#endregion

	}

	public struct DocumentModelState
	{
		public static readonly DocumentModelState Default = new DocumentModelState(MagnificationType.Default, true, false);

		public readonly MagnificationType Magnification;
		public readonly bool ShowOverlays;
		public readonly bool ShowScratchView;

		public DocumentModelState(MagnificationType mag, bool showOverlays, bool showScratchView)
		{
			Magnification = mag;
			ShowOverlays = showOverlays;
			ShowScratchView = showScratchView;
		}
	}
}
