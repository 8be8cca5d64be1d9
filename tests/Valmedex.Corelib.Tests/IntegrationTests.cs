using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Amazon.S3;
using Amazon.S3.Model;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Microsoft.SemanticKernel;
using Valmedex.Corelib.N8N.Configurations;
using Valmedex.Corelib.N8N.Extensions;
using Valmedex.Corelib.Shared.LLMIntegration.Base;
using Valmedex.Corelib.Shared.LLMIntegration.Extensions;
using Valmedex.Corelib.Shared.LLMIntegration.OpenAI.Extensions;
using Valmedex.Corelib.Shared.LLMIntegration.OpenAI.Settings;
using Valmedex.Corelib.Shared.ObjectStorage.Base;
using Valmedex.Corelib.Shared.ObjectStorage.Extensions;
using Valmedex.Corelib.Shared.ObjectStorage.Models;
using Valmedex.Corelib.Shared.ObjectStorage.Models.Validation;
using Valmedex.Corelib.Shared.Urls.Extensions;
using Valmedex.Corelib.Shared.Urls.Services;
using Valmedex.Corelib.Shared.Verification;
using Valmedex.Corelib.Shared.Verification.Contract;
using Valmedex.Corelib.Shared.Verification.Enums;
using Valmedex.Corelib.Shared.Verification.Models;
using Valmedex.Corelib.Shared.Verification.Persistance;
using Valmedex.Corelib.Shared.Verification.Service;

namespace Valmedex.Corelib.Tests;

public class ObjectStorageTests
{
    /// <summary>
    /// Custom rule added through the storage options. It rejects names ending in ".exe"
    /// (case-sensitive) with its own message and accepts everything else, so the last upload check
    /// can show that custom rules run and report their text.
    /// </summary>
    private sealed class NoExecutablesRule : IFileValidationRule
    {
        public string RuleName => "NoExecutables";

        public StorageOperationResult<bool> Validate(IFormFile file) => file.FileName.EndsWith(".exe")
            ? StorageOperationResult<bool>.Failure("Executables are not accepted")
            : StorageOperationResult<bool>.Success(true);
    }

    /// <summary>
    /// Builds an IFormFile over a zero-filled buffer of the given size. Headers is assigned before
    /// ContentType in the initializer because FormFile stores ContentType in its Headers, which
    /// would otherwise be null.
    /// </summary>
    private static IFormFile File(string name, string contentType, int size) =>
        new FormFile(new MemoryStream(new byte[size]), 0, size, "file", name) { Headers = new HeaderDictionary(), ContentType = contentType };

    [Fact]
    public async Task Uploads_with_and_without_prefix_validates_and_deletes_on_the_S3_server()
    {
        var services = new ServiceCollection().AddLogging();
        // The limits are chosen so that each validation branch can be reached. The default limit
        // is 1024 bytes, image/jpeg has its own 512-byte limit, and only png and octet-stream are
        // allowed types.
        services.AddArvanCloudStorage(options =>
        {
            options.ServiceURL = "http://127.0.0.1:5055";
            options.Region = "us-east-1";
            options.AccessKey = "test";
            options.SecretKey = "test";
            options.DefaultMaxSize = 1024;
            options.MimeTypeMaxSizes["image/jpeg"] = 512;
            options.AllowedMimeTypes = ["image/png", "application/octet-stream"];
            options.AddValidationRule(new NoExecutablesRule());
        });
        await using var provider = services.BuildServiceProvider();
        var s3 = provider.GetRequiredService<IAmazonS3>();
        // The bucket name comes from the enum member's name, "valmedex", and the bucket must exist
        // before any upload to it.
        await s3.PutBucketAsync(nameof(BucketTypes.valmedex));
        var storage = provider.GetRequiredService<IObjectStorageService>();

        // The original name "Photo.PNG" produces a key ending in lower-case ".png", so the stored
        // extension is normalised to lower case.
        var plain = await storage.UploadFileAsync(File("Photo.PNG", "image/png", 100), BucketTypes.valmedex);
        Assert.True(plain.IsSuccess, plain.ErrorMessage);
        Assert.EndsWith(".png", plain.Data);
        // The prefix "users/7" is given without a trailing slash, yet the key starts with
        // "users/7/", so the service inserts the separator itself.
        var prefixed = await storage.UploadFileAsync(File("photo.png", "image/png", 10), BucketTypes.valmedex, "users/7");
        Assert.StartsWith("users/7/", prefixed.Data);
        // Reading the metadata straight from S3 confirms that all 100 bytes were stored and that
        // the form file's content type became the object's Content-Type.
        Assert.Equal(100, (await s3.GetObjectMetadataAsync("valmedex", plain.Data)).ContentLength);
        Assert.Equal("image/png", (await s3.GetObjectMetadataAsync("valmedex", prefixed.Data)).Headers.ContentType);

        Assert.True((await storage.DeleteFileAsync(BucketTypes.valmedex, prefixed.Data!)).IsSuccess);
        // Once the object is deleted, a metadata lookup for its key fails with AmazonS3Exception.
        await Assert.ThrowsAsync<AmazonS3Exception>(() => s3.GetObjectMetadataAsync("valmedex", prefixed.Data));
        // A key made only of whitespace is reported as missing instead of being deleted.
        Assert.Equal("Key name must be provided", (await storage.DeleteFileAsync(BucketTypes.valmedex, " ")).ErrorMessage);

        // A zero-length file fails with the empty-file message before any size or type check.
        Assert.Equal("File is null or empty", (await storage.UploadFileAsync(File("a.png", "image/png", 0), BucketTypes.valmedex)).ErrorMessage);
        // A 2048-byte png has no per-type limit, so the 1024-byte default applies.
        Assert.Equal("File size exceeds limit of 1024 bytes", (await storage.UploadFileAsync(File("a.png", "image/png", 2048), BucketTypes.valmedex)).ErrorMessage);
        // A 600-byte jpeg hits its own 512-byte limit. The error is about size even though
        // image/jpeg is not an allowed type, which shows the size check runs before the type
        // check.
        Assert.Equal("File size exceeds limit of 512 bytes", (await storage.UploadFileAsync(File("a.jpg", "image/jpeg", 600), BucketTypes.valmedex)).ErrorMessage);
        // A 5-byte text/html file passes the size checks and then fails on the allowed-type list.
        Assert.Equal("Unsupported MIME type: text/html", (await storage.UploadFileAsync(File("a.html", "text/html", 5), BucketTypes.valmedex)).ErrorMessage);
        // application/octet-stream is allowed and small, so only the custom rule can reject this
        // file.
        Assert.Equal("Executables are not accepted", (await storage.UploadFileAsync(File("a.exe", "application/octet-stream", 5), BucketTypes.valmedex)).ErrorMessage);
    }
}

public class LlmTests
{
    /// <summary>
    /// Returns the content of the last message whose role is "user", which is the prompt text. If
    /// there is none, Last throws.
    /// </summary>
    private static string LastUserMessage(JsonNode body) =>
        body["messages"]!.AsArray().Last(m => (string?)m!["role"] == "user")!["content"]!.ToString();

    /// <summary>
    /// Fake model server. A path ending in /chat/completions gets an OpenAI-style completion; every
    /// other path gets the chat shape with message and done fields used by the Llama client. The
    /// reply echoes the requested model id and the prompt, so each assertion shows which settings
    /// reached which kernel.
    /// </summary>
    private static (int, string, Dictionary<string, string>?) Answer(LocalHttpServer.Request request)
    {
        var body = JsonNode.Parse(request.Body)!;
        var reply = $"echo from {body["model"]}: {LastUserMessage(body)}";
        if (request.PathAndQuery.EndsWith("/chat/completions"))
            return (200, new JsonObject
            {
                ["id"] = "chatcmpl-1", ["object"] = "chat.completion", ["created"] = 1700000000, ["model"] = body["model"]!.ToString(),
                ["choices"] = new JsonArray(new JsonObject
                {
                    ["index"] = 0, ["finish_reason"] = "stop",
                    ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = reply }
                }),
                ["usage"] = new JsonObject { ["prompt_tokens"] = 1, ["completion_tokens"] = 1, ["total_tokens"] = 2 }
            }.ToJsonString(), null);
        return (200, new JsonObject
        {
            ["model"] = body["model"]!.ToString(), ["created_at"] = "2024-01-01T00:00:00Z",
            ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = reply },
            ["done"] = true, ["done_reason"] = "stop"
        }.ToJsonString(), null);
    }

    [Fact]
    public async Task Factory_builds_OpenAI_and_Llama_kernels_whose_chat_completion_answers()
    {
        using var server = new LocalHttpServer(Answer);
        var services = new ServiceCollection();
        // The OpenAI endpoint gets "/v1" appended while the Llama endpoint is the bare base URL.
        // The path assertions at the end of each block depend on this difference.
        services.AddLLMService<OpenAISettings>(LLMType.OpenAI, s => { s.ModelId = "gpt-test"; s.ApiKey = "sk-test"; s.EndPoint = server.BaseUrl + "/v1"; });
        services.AddLLMService<LlamaSettings>(LLMType.Llama, s => { s.ModelId = "llama-test"; s.ApiKey = "none"; s.EndPoint = server.BaseUrl; });
        await using var provider = services.BuildServiceProvider();
        var factory = provider.GetRequiredService<LLMServiceFactory>();

        var openAi = factory.CreateService(LLMType.OpenAI);
        Assert.Equal(LLMType.OpenAI, openAi.ModelType);
        // For the OpenAI kernel the prompt "hello kernel" comes back as "echo from gpt-test: hello
        // kernel", which shows that the configured model id was sent.
        var openAiAnswer = await (await openAi.GetKernelAsync()).InvokePromptAsync("hello kernel");
        Assert.Equal("echo from gpt-test: hello kernel", openAiAnswer.ToString());
        // The OpenAI client appends chat/completions to the configured endpoint, so the recorded
        // path ends in "/v1/chat/completions".
        Assert.EndsWith("/v1/chat/completions", server.Next().PathAndQuery);

        var llama = factory.CreateService(LLMType.Llama);
        var llamaAnswer = await (await llama.GetKernelAsync()).InvokePromptAsync("hello llama");
        Assert.Equal("echo from llama-test: hello llama", llamaAnswer.ToString());
        // The Llama client calls /api/chat on the base URL.
        Assert.Equal("/api/chat", server.Next().PathAndQuery);

        // Asking for an LLMType value that has no registration makes the factory throw
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => factory.CreateService((LLMType)9));
    }
}

public class VerificationTests
{
    /// <summary>
    /// Builds a seeded context on an in-memory SQLite database. That database exists only while its
    /// connection is open, so the connection is opened here and handed to the context instead of
    /// being given as a connection string. EnsureCreatedAsync then builds the schema on it.
    /// </summary>
    private static async Task<VerificationDbContext> SeededAsync()
    {
        var connection = new Microsoft.Data.Sqlite.SqliteConnection("DataSource=:memory:");
        await connection.OpenAsync();
        var context = new VerificationDbContext(new DbContextOptionsBuilder<VerificationDbContext>().UseSqlite(connection).Options);
        await context.Database.EnsureCreatedAsync();

        var request = new VerificationRequest();
        context.VerificationRequests.Add(request);
        var first = new Verification { Title = "A", CompanyId = 100 };
        var second = new Verification { Title = "A again", CompanyId = 100 };
        var other = new Verification { Title = "B", CompanyId = 200 };
        context.Verifications.AddRange(first, second, other);
        // This first save assigns the database ids of the request and the verifications, which the
        // members below refer to.
        await context.SaveChangesAsync();

        // User 7 is a member of two verifications that both belong to company 100, one linked to
        // the request and one not. User 8 is a member only of the verification for company 200.
        context.AddRange(
            new VerificationMember(7, VerificationMemberRole.Ceo, "Ali", "0912", "a@x.test", "CEO", "001", first.Id, request.Id),
            new VerificationMember(7, VerificationMemberRole.Ceo, "Ali", "0912", "a@x.test", "CEO", "001", second.Id, null),
            new VerificationMember(8, VerificationMemberRole.Ceo, "Sara", "0913", "s@x.test", "CEO", "002", other.Id, null));
        await context.SaveChangesAsync();
        return context;
    }

    [Fact]
    public async Task Company_access_comes_from_the_verification_members()
    {
        await using var context = await SeededAsync();
        var service = new CompanyAccessService(context);

        // User 7 has two memberships in company 100, yet the result holds 100 only once, so
        // company ids are de-duplicated.
        Assert.Equal([100L], await service.GetVerifiedCompanyByUserId(7, CancellationToken.None));
        // A user with no memberships gets an empty result, not an exception.
        Assert.Empty(await service.GetVerifiedCompanyByUserId(9, CancellationToken.None));
        Assert.True(await service.HasAccess(7, 100, CancellationToken.None));
        // User 7 has no membership in company 200's verification, so access to it is denied.
        Assert.False(await service.HasAccess(7, 200, CancellationToken.None));
    }

    [Fact]
    public void AddVerificationService_needs_a_connection_string()
    {
        // Registering with empty configuration fails at registration time, and the message
        // mentions the connection string.
        var missing = Assert.Throws<ArgumentException>(() => new ServiceCollection().AddVerificationService(new ConfigurationBuilder().Build()));
        Assert.Contains("connection string", missing.Message);

        // With VerificationSettings:ConnectionString present, registration succeeds. The interface
        // resolves to CompanyAccessService from a scope.
        using var provider = new ServiceCollection().AddVerificationService(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["VerificationSettings:ConnectionString"] = "Server=127.0.0.1;Database=verification" })
            .Build()).BuildServiceProvider();
        using var scope = provider.CreateScope();
        Assert.IsType<CompanyAccessService>(scope.ServiceProvider.GetRequiredService<ICompanyAccessService>());
    }
}

public class CommonUrlsAndN8nTests
{
    /// <summary>
    /// Minimal IHostEnvironment that carries only the name under test. The content root is the test
    /// output folder and the file provider serves nothing.
    /// </summary>
    private sealed class Environment(string name) : IHostEnvironment
    {
        public string EnvironmentName { get; set; } = name;
        public string ApplicationName { get; set; } = "tests";
        public string ContentRootPath { get; set; } = AppContext.BaseDirectory;
        public IFileProvider ContentRootFileProvider { get; set; } = new NullFileProvider();
    }

    /// <summary>
    /// Matching of names is not case-sensitive: lower-case "qa" still maps to its URL. An unmapped
    /// name such as "Sandbox" makes GetCurrentEnvironmentUrl throw InvalidOperationException.
    /// </summary>
    [Theory]
    [InlineData("Development", "https://dev.portal.example")]
    [InlineData("qa", "https://qa.portal.example")]
    [InlineData("Staging", "https://stage.portal.example")]
    [InlineData("Production", "https://portal.example")]
    [InlineData("Sandbox", null)]
    public void Common_url_follows_the_environment(string environment, string? expected)
    {
        var hostEnvironment = new Environment(environment);
        // The environment is registered as a singleton and also passed to
        // AddCommonUrlsIntegration, so both routes see the same name.
        using var provider = new ServiceCollection().AddSingleton<IHostEnvironment>(hostEnvironment)
            .AddCommonUrlsIntegration(hostEnvironment).BuildServiceProvider();
        using var scope = provider.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<CommonUrlsService>();

        if (expected is null)
            Assert.Throws<InvalidOperationException>(() => service.GetCurrentEnvironmentUrl());
        else
            Assert.Equal(expected, service.GetCurrentEnvironmentUrl());
    }

    [Fact]
    public void AddN8n_binds_the_N8N_section()
    {
        // Keys under the "N8N" section bind to N8nOptions, including the nested Subscription
        // object, through IOptions.
        using var provider = new ServiceCollection().AddN8n(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["N8N:Username"] = "bot",
            ["N8N:Subscription:TrialSubscriptionActivateWebhook"] = "http://127.0.0.1/hook"
        }).Build()).BuildServiceProvider();

        var options = provider.GetRequiredService<IOptions<N8nOptions>>().Value;
        Assert.Equal("bot", options.Username);
        Assert.Equal("http://127.0.0.1/hook", options.Subscription.TrialSubscriptionActivateWebhook);
    }
}
