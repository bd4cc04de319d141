/*
 * Builds the example app: controllers, a scoped items client, CORS from the CorsOrigins setting,
 * and Swagger under the title and version below. Its pipeline applies forwarded headers before the
 * token middleware, CORS, Swagger and the controllers.
 */
using Melrinix.Common.RESTAPI.Middlewares;
using Melrinix.Common.RESTAPI.Utils;
using Melrinix.Example;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

const string title = "Example";
// Appears as v2 in the Swagger document path and version.
const double version = 2;
const string corsPolicy = "ExampleOrigins";

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddScoped<ItemsWebService>();
builder.Services.AllowCors(builder.Configuration.GetSection("CorsOrigins").Get<string[]>(), corsPolicy);
builder.Services.AddSwaggerGen(o => SwaggerExtensions.AddSwaggerGen(o, title, version));

var app = builder.Build();
app.AddForwardHeaders();
app.UseMiddleware<BasicTokenMiddleware>();
app.AddCors(corsPolicy);
app.AddSwagger(o => SwaggerExtensions.SetSwaggerUI(o, title, version));
app.MapControllers();
app.Run();
