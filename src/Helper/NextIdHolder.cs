/*
 * Hands out increasing ids starting at 1; Clear makes the next one 1 again.
 */
namespace Helper
{
    public class NextIdHolder
    {
        private int currentId;
        
        public int CreateNextId()
        {
            currentId++;
            return currentId;
        }
        
        public void Clear()
        {
            currentId = 0;
        }
    }
}
