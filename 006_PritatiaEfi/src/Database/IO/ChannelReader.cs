/*
 * Loads channel definitions from the product database as ScalarChannel or BooleanChannel objects,
 * choosing the record kind from the channel's core type. The static Read converts the type to a
 * database class, builds the matching query string and deserializes one row. The instance Read
 * takes the type and product from the translation table and uses the product database given at
 * construction. ChannelCache fills, on its first read, one array of every scalar channel and one
 * of every boolean channel for the table's product.
 */
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Db;
using Pritatia.Efi.HTL;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Database.IO;

public class ChannelReader
{
    private TranslationTable _htt;

    /// <summary>
    /// Null until ChannelCache is first read; after that it holds exactly two entries, Scalar and
    /// Boolean.
    /// </summary>
    private Dictionary<PritatiaDbValueTypes, Channel[]>? _channelCache;

    private PritatiaProductDb _productDb;

    public ChannelReader(TranslationTable htt, PritatiaProductDb productDb)
    {
        _htt = htt;
        _productDb = productDb;
    }

    private Dictionary<PritatiaDbValueTypes, Channel[]> ChannelCache
    {
        get
        {
            if (_channelCache == null)
            {
                _channelCache = new Dictionary<PritatiaDbValueTypes, Channel[]>(3);
                var db = DatabaseProvider.GetProvider().GetDatabase<PritatiaProductDb>();
                var secuery = new ScalarChannelQueryStringBuilder((int)_htt.Product);
                _channelCache.Add(
                    PritatiaDbValueTypes.Scalar,
                    db.DeserializeAll<ScalarChannel>(secuery.QueryString)
                );
                var becuery = new BooleanChannelQueryStringBuilder((int)_htt.Product);
                _channelCache.Add(
                    PritatiaDbValueTypes.Boolean,
                    db.DeserializeAll<BooleanChannel>(becuery.QueryString)
                );
            }
            return _channelCache;
        }
    }



    /// <summary>
    /// Returns null for any class other than Scalar or Boolean. The scalar query is narrowed by
    /// both product and channel id, while the boolean query is narrowed by channel id only.
    /// </summary>
    public static Channel? Read(Sdk.Channels channel, CoreTypes type, Products product, PritatiaDatabase db)
    {
        var dbType = DbTypeConverter.PritatiaDbClass(type);
        PritatiaProductDbQueryBuilder? querier;
        switch (dbType)
        {
            case PritatiaDbValueTypes.Scalar:
                querier = new ScalarChannelQueryStringBuilder((int)product, (int)channel);
                return db.DeserializeFrom<ScalarChannel>(querier.QueryString);
            case PritatiaDbValueTypes.Boolean:
                querier = new BooleanChannelQueryStringBuilder((int)channel);
                return db.DeserializeFrom<BooleanChannel>(querier.QueryString);
        }
        return null;
    }


    public Channel? Read(Sdk.Channels channel)
    {
        DbTypeConverter.PritatiaDbClass(_htt.Channel(channel).Type);
        // The type is looked up from the translation table for this channel, so the caller only
        // supplies the channel.
        return Read(channel, _htt.Channel(channel).Type, _htt.Product, _productDb);
    }
}
