namespace Underwater
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (Controller controller = new Controller())
            {
                controller.Run();
            }
        }
    }
#endif
}
