// Stand-in for the tool-api server's tool calls (see ToolApiServer.cs).
public partial class ToolApiServer
{
    private void AddToolRoutes()
    {
    }
}
