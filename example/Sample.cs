namespace Shiping
{
    // Keeps the custmer ordrs in one place.
    public class OrdrBook
    {
        private int countr = 0;

        public void AddItm(string itmName)
        {
            Log("Aded an itm");
        }
    }
}
