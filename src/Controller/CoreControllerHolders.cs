/*
 * Each holder stores its constructor arguments in properties with private setters, and no code
 * here changes them afterwards, so a built value stays fixed. The generic parameters let each
 * holder carry whatever types the combined streams emit, either as a named pair or as a single
 * flag.
 */
namespace Controller
{
    // Small value holders for CoreController's combined startup streams.

    internal sealed class ReadyLocations<TIsReady, TLocations>
    {
        public TIsReady isReady { get; private set; }
        public TLocations locations { get; private set; }

        public ReadyLocations(TIsReady isReady, TLocations locations)
        {
            this.isReady = isReady;
            this.locations = locations;
        }
    }

    internal sealed class ProductsAndItems<TProducts, TItems>
    {
        public TProducts products { get; private set; }
        public TItems items { get; private set; }

        public ProductsAndItems(TProducts products, TItems items)
        {
            this.products = products;
            this.items = items;
        }
    }

    internal sealed class ReadyFlag<TReady>
    {
        public TReady Ready { get; private set; }

        public ReadyFlag(TReady ready)
        {
            Ready = ready;
        }
    }
}
