namespace Controller
{
    // Small value holders for CoreController's combined startup streams.

    internal sealed class wi<TIsReady, TLocations>
    {
        public TIsReady isReady { get; private set; }
        public TLocations locations { get; private set; }

        public wi(TIsReady isReady, TLocations locations)
        {
            this.isReady = isReady;
            this.locations = locations;
        }
    }

    internal sealed class wj<TProducts, TItems>
    {
        public TProducts products { get; private set; }
        public TItems items { get; private set; }

        public wj(TProducts products, TItems items)
        {
            this.products = products;
            this.items = items;
        }
    }

    internal sealed class wk<TReady>
    {
        public TReady Ready { get; private set; }

        public wk(TReady ready)
        {
            Ready = ready;
        }
    }
}
