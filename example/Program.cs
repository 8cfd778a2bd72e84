// The start: replaced by the console program of the menu scene.
internal static class Program { static void Main() { } }
