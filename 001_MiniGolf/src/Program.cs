namespace MiniGolf
{
    static class Program
    {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
        static void Main(string[] args)
        {
            // Disposing the game releases graphics and content resources when Run returns.
            using (MiniGolfGame game = new MiniGolfGame())
            {
                game.Run();
            }
        }
    }
}
