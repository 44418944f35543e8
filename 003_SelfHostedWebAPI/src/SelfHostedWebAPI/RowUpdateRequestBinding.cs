using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using SharedWebAPI.Models;

namespace SelfHostedWebAPI
{
    /// <summary>
    /// The row requests of api/data/TraceGraphRows bind as TargetHostDTO, their one implementation.
    /// </summary>
    public class RowUpdateRequestBinderProvider : IModelBinderProvider
    {
        public IModelBinder GetBinder(ModelBinderProviderContext context)
        {
            if (context.Metadata.ModelType != typeof(IRowUpdateRequest))
                return null;
            return context.CreateBinder(context.MetadataProvider.GetMetadataForType(typeof(TargetHostDTO)));
        }
    }

    /// <summary>
    /// The row requests of the hub's TraceGraphRows read as TargetHostDTO.
    /// </summary>
    public class RowUpdateRequestConverter : JsonConverter<IRowUpdateRequest>
    {
        public override IRowUpdateRequest Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return JsonSerializer.Deserialize<TargetHostDTO>(ref reader, options);
        }

        public override void Write(Utf8JsonWriter writer, IRowUpdateRequest value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, (object)value, options);
        }
    }
}
