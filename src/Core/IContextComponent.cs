/*
 * Components receive the core provider through Init to reach the context and models.
 */
namespace Core
{
    public interface IContextComponent
    {
        void Init(ICoreProvider Core);
    }
}
