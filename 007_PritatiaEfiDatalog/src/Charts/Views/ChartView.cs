/*
 * Maps chart views, and the channels shown in them, to database rows. ChartView is a row of
 * tblChartViewCollectionViews linked to its collection by CollectionId, and ChartViewChannel is a
 * row of tblChartViewChannels linked to its view by ViewId. Persisted properties carry
 * DbFieldName, those marked DbInsertOnlyField are set at insert, and the editable ones report
 * changes through SetDbProperty from BaseDbObject. A view keeps its channels in memory in an
 * ObservableCollection that the copy constructor does not carry over.
 */
using Pritatia.Efi.Database;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Pritatia.Efi.Datalog.Charts.Views
{
    /// <summary>
    /// <para>
    /// TblChartViewCollectionView -> tblChartViewCollections, 1:n <para/>
    /// TblChartViewCollectionViewChannel ->TblChartViewCollectionView, 1:n
    /// </para>
    /// </summary>
    public class ChartView : BaseDbObject, IDbSingleTableObjectMapping, IChartView, IPritatiaAutoRowId
    {
        public static String TableName = "tblChartViewCollectionViews";

        /// <summary>
        /// Null until the row is inserted; a ChartViewChannel built from this view copies this
        /// value into its ViewId.
        /// </summary>
        [DbInsertOnlyField(true)]
        [DbFieldName("id")]
        public long? Id { get; set; }

        [DbFieldName("collection_id")]
        public long CollectionId { get; set; }

        protected int _position;
        /// <summary>
        /// Stored as list_order, the view's place within its collection; the importer sets it from
        /// the view's order in the stream.
        /// </summary>
        [DbFieldName("list_order")]
        public int Position
        {
            get => _position;
            set
            {
                if (_position != value)
                {
                    _position = value;
                    SetDbProperty(ref _position, value, nameof(Position));
                }
            }
        }
        
        protected string _name;
        [DbFieldName("name")]
        public virtual String Name
        {
            get => _name;
            set
            {
                SetDbProperty(ref _name, value, nameof(Name));
            }
        }
        
        protected int _group;
        [DbFieldName("chart_group")]
        public int Group { 
            get => _group;
            set
            {
                SetDbProperty(ref _group, value, nameof(Group));
            }
        }
        
        /// <summary>
        /// Values of Visibility; Status_Hidden is the largest.
        /// </summary>
        public const int Status_Expanded = 0;
        public const int Status_Minimized = 1;
        public const int Status_Hidden = 2;

        protected int _visibility;
        [DbFieldName("visibility")]
        public int Visibility { 
            get => _visibility;
            set
            {
                SetDbProperty(ref _visibility, value, nameof(Visibility));
            }
        }
        /// <summary>
        /// These flags are not mapped to columns, so they exist only in memory.
        /// </summary>
        public bool IsStatsVisible { get; set; } = false;
        public bool IsRangeVisible { get; set; } = false;


        public ObservableCollection<ChartViewChannel> Channels { get; protected set; }

        
        /// <summary>
        /// Copies the stored fields and the stats flag but starts with an empty Channels list;
        /// IsRangeVisible keeps its default of false.
        /// </summary>
        public ChartView(ChartView chartView) : base(chartView)
        {
            CollectionId = chartView.CollectionId;
            Id = chartView.Id;
            _name = chartView._name;
            _visibility = chartView._visibility;
            _group = chartView._group;
            _position = chartView.Position;
            IsStatsVisible = chartView.IsStatsVisible;
            Channels = new ObservableCollection<ChartViewChannel>();

        }
        /// <summary>
        /// Creates an empty view for an existing collection, as the importer does once the
        /// collection has its Id.
        /// </summary>
        internal ChartView(long col_id) : this()
        {
            CollectionId = col_id;
        }
        public ChartView()
        {
            Channels = new ObservableCollection<ChartViewChannel> ();
        }

        public string Table => TableName;

        public override string ToString() => $"chrtvw({CollectionId}:{Position}):{Name}-grp{_group}-{(Visibility)_visibility}";
    }

    public class ChartViewChannel : BaseDbObject, IDbSingleTableObjectMapping
    {
        public static string TableName = "tblChartViewChannels";

        private int _order;

        [DbInsertOnlyField(true)]
        [DbFieldName("view_id")]
        public long? ViewId { get; set; }

        [DbInsertOnlyField(true)]
        [DbFieldName("channel_id")]
        public uint Id { get; protected set;}

        [DbInsertOnlyField(true)]
        [DbFieldName("product_id")]
        public Sdk.Products Product { get; set;}
       
        [DbInsertOnlyField(true)]
        [DbFieldName("product_inst_uid")]
        public PritatiaUUID ProductInstanceId { get; set;}

        [DbFieldName("list_order")]
        public int Order {
            get => _order;
            set
            {
                SetDbProperty(ref _order, value, nameof(Order));
            }
        }
        //Chart Group, for building in charting area
        public int Group { get; set; }

        /// <summary>
        /// A new channel starts with no product and the empty instance uuid rather than null.
        /// </summary>
        public ChartViewChannel()
        {
            ProductInstanceId = PritatiaUUID.Empty;
            Product = Sdk.Products.NoProduct;
        }

        /// <summary>
        /// Copies the parent's Id as it is at this moment; a later change to the parent's Id does
        /// not reach this channel.
        /// </summary>
        public ChartViewChannel(uint id, ChartView parentView) : this()
        {
            Id = id;
            ViewId = parentView.Id;
        }

        /// <summary>
        /// The copy takes the stored fields, but Group keeps its default.
        /// </summary>
        public ChartViewChannel(ChartViewChannel copy) : base(copy)
        {
            Id = copy.Id;
            ViewId = copy.ViewId;
            Product = copy.Product;
            ProductInstanceId = copy.ProductInstanceId;
            _order = copy.Order;
        }

        public string Table => TableName;
        public override string ToString() => $"ch:{Id}vw:{ViewId}prod:{Product}ord:{Order}grp{Group}";
    }
}
