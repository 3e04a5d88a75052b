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
                // The pad is a virtual one driven from the keyboard (stubs/VirtualGamePad.cs).
                Stubs.VirtualGamePad.Attach(game);
                game.Run();
            }
        }
    }
}
