/*
 * Runs the licence client against a local HttpListener that answers every request with status 403
 * and a body chosen by the test, recording each request's path and body. The tests check how the
 * client sorts outcomes: a JSON error text becomes a refusal carrying those words, HTML, an empty
 * error or bad base64 become BadAnswer, an unreleased deactivation is not success, and a closed
 * port is a transport failure. It also checks the buy link built from the base address.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using QuasaLor.Core.Licensing;
using QuasaLor.Platform.Licensing;

namespace QuasaLor.Tests;

/// <summary>The client against a licence server on loopback that never grants anything.</summary>
public sealed class LicenceClientTests : IDisposable
{
    private readonly HttpListener _server = new();
    private readonly Uri _base;
    /// <summary>
    /// Set by a test before its call; Serve sends it as the body of every response.
    /// </summary>
    private string _answer = "";
    /// <summary>
    /// Path and body of the latest request, written by Serve before it replies, so a test reads it
    /// after awaiting the call.
    /// </summary>
    private string? _asked;

    public LicenceClientTests()
    {
        // The prefix needs a concrete port, so a free one is found first; HttpListener prefixes
        // must end with a slash.
        _base = new Uri($"http://127.0.0.1:{FreePort()}/licence/");
        _server.Prefixes.Add(_base.AbsoluteUri);
        _server.Start();
        // Serve runs in the background for the whole fixture; the discarded task ends through the
        // catch inside it.
        _ = Task.Run(Serve);
    }

    /// <summary>
    /// Closing the listener makes the pending GetContextAsync throw one of the caught exceptions,
    /// which ends the Serve loop.
    /// </summary>
    public void Dispose() => _server.Close();

    private async Task Serve()
    {
        try
        {
            while (_server.IsListening)
            {
                var context = await _server.GetContextAsync();
                // The body is read to the end before replying, so the recorded text holds the JSON
                // the client sent.
                using (var body = new StreamReader(context.Request.InputStream)) _asked = context.Request.Url!.AbsolutePath + " " + await body.ReadToEndAsync();
                var bytes = Encoding.UTF8.GetBytes(_answer);
                context.Response.StatusCode = 403;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }
        catch (Exception e) when (e is HttpListenerException or ObjectDisposedException) { }
    }

    private static int FreePort()
    {
        // Port 0 lets the system pick a free loopback port, which is read and then released for
        // the listener to bind.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// The culture function returns pt-BR, which the buy link carries as its locale.
    /// </summary>
    private LicenceClient Client(Uri? at = null) => new(at ?? _base, () => "pt-BR", "", "DESK-1");

    [Fact]
    public async Task ARefusalCarriesTheServersOwnWords()
    {
        _answer = """{"error":"Esta chave já está em uso."}""";

        var call = await Client().ActivateAsync("QL-KEY", "win:ABC");

        // The cast makes both sides LicenceCallFailure?, so Assert.Equal compares them as one
        // type.
        Assert.Equal((LicenceCallFailure?)LicenceCallFailure.Refused, call.Failure);
        Assert.Equal("Esta chave já está em uso.", call.Refusal);
        // Activation posts to the activate route under the base, with the machine id as a JSON
        // field in the body.
        Assert.StartsWith("/licence/activate ", _asked);
        Assert.Contains("\"machine\":\"win:ABC\"", _asked);
    }

    [Theory]
    [InlineData("<html>bad gateway</html>")]
    [InlineData("""{"error":""}""")]
    [InlineData("""{"trial":{"payload":"not base64!"}}""")]
    public async Task AnAnswerThatCannotBeReadIsABadAnswer(string answer)
    {
        _answer = answer;

        var call = await Client().TrialPassAsync("win:ABC");

        Assert.Equal((LicenceCallFailure?)LicenceCallFailure.BadAnswer, call.Failure);
        Assert.Null(call.Refusal);
    }

    [Fact]
    public async Task ADeactivationNotReleasedIsNotASuccess()
    {
        _answer = """{"released":false}""";

        var call = await Client().DeactivateAsync(new LicenceReceipt("QL-KEY", "me@example.com", "win:ABC", "inst-1", "quasalor",
            DateTimeOffset.UnixEpoch, DateTimeOffset.UnixEpoch));

        Assert.False(call.Succeeded);
    }

    [Fact]
    public async Task NoServerIsATransportFailure()
    {
        // A free port with nothing bound refuses the connection, which the client reports as
        // Transport.
        var nobody = new Uri($"http://127.0.0.1:{FreePort()}/");

        var call = await Client(nobody).ActivateAsync("QL-KEY", "win:ABC");

        Assert.Equal((LicenceCallFailure?)LicenceCallFailure.Transport, call.Failure);
    }

    [Fact]
    public void TheBuyPageNamesTheCurrencyAndTheLanguagesRoute() =>
        Assert.Equal(_base.AbsoluteUri + "comprar?currency=BRL&locale=pt-BR&app=1", Client().BuyPage(PriceCurrency.Brl).AbsoluteUri);
}
