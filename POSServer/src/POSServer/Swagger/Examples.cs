/*
 * Swagger support. The three IExamplesProvider classes supply sample bodies that
 * AddSwaggerExamplesFromAssemblyOf in Program registers. The attribute and the request body filter
 * let an action that takes its body as object be documented with a concrete model. The filter
 * generates that model's schema and puts it on every media type of the body.
 */
using System;
using System.Reflection;
using CommonClasses;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.Filters;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace POSServer.Swagger
{
    public class ExampleConnectProperties : IExamplesProvider<ConnectProperties>
    {
        public ConnectProperties GetExamples()
        {
            // The same TCP settings as in the DeviceDTO example, so both examples show one device.
            return new TCPConnectProperties() { host = "127.0.0.1", port = 9100 };
        }
    }

    public class ExampleDeviceDTO : IExamplesProvider<DeviceDTO>
    {
        public DeviceDTO GetExamples()
        {
            return new DeviceDTO()
            {
                id = "TEST_POST1",
                name = "name_TEST_POST1",
                type = DeviceType.privatbank,
                protocol = ProtocolType.Verifone,
                codeRegistation = "shop1",
                properties = new TCPConnectProperties() { host = "127.0.0.1", port = 9100 }
            };
        }
    }

    public class ExamplePerformPurchaseDTO : IExamplesProvider<PerformPurchaseDTO>
    {
        public PerformPurchaseDTO GetExamples()
        {
            // The example leaves merchant_id empty.
            return new PerformPurchaseDTO() { amount = 12.34m, merchant_id = "" };
        }
    }

    /// <summary>
    /// Names the model of a body taken as object, so Swagger documents it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class SwaggerRequestBodyWithModelAttribute : Attribute
    {
        public Type ModelType { get; }

        public SwaggerRequestBodyWithModelAttribute(Type modelType)
        {
            ModelType = modelType;
        }
    }

    /// <summary>
    /// Documents a body marked with SwaggerRequestBodyWithModel as its model.
    /// </summary>
    public class SwaggerRequestBodyWithModelFilter : IRequestBodyFilter
    {
        public void Apply(IOpenApiRequestBody requestBody, RequestBodyFilterContext context)
        {
            // Without a body parameter description, parameter info or the attribute, the chain
            // yields null and the body keeps its default schema.
            var attribute = context.BodyParameterDescription?.ParameterInfo()?.GetCustomAttribute<SwaggerRequestBodyWithModelAttribute>();
            if (attribute == null || requestBody.Content == null)
                return;
            // One schema is generated and shared by all media types of the body, so
            // application/json and any other content type document the same model.
            var schema = context.SchemaGenerator.GenerateSchema(attribute.ModelType, context.SchemaRepository);
            foreach (var mediaType in requestBody.Content.Values)
                mediaType.Schema = schema;
        }
    }
}
