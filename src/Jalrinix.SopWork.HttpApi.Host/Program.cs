// Builds the host from SopWorkHttpApiHostModule, initializes its modules, then serves requests.
var builder = WebApplication.CreateBuilder(args);
await builder.AddApplicationAsync<Jalrinix.SopWork.SopWorkHttpApiHostModule>();
var app = builder.Build();
await app.InitializeApplicationAsync();
await app.RunAsync();

public partial class Program
{
}
