/*
 * Lets IRowUpdateRequest values be filled in from a request. MVC model binding does it through a
 * provider whose binder binds TargetHostDTO in the interface's place. JSON reading does it through
 * a converter that deserializes TargetHostDTO. Both paths yield the same concrete type.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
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
            // Returning null tells MVC to ask the next provider.
            if (context.Metadata.ModelType != typeof(IRowUpdateRequest))
                return null;
            var metadata = context.MetadataProvider.GetMetadataForType(typeof(TargetHostDTO));
            return new RowUpdateRequestBinder(context.CreateBinder(metadata), metadata);
        }
    }

    class RowUpdateRequestBinder : IModelBinder
    {
        readonly IModelBinder _binder;
        readonly ModelMetadata _metadata;

        public RowUpdateRequestBinder(IModelBinder binder, ModelMetadata metadata)
        {
            _binder = binder;
            _metadata = metadata;
        }

        public async Task BindModelAsync(ModelBindingContext bindingContext)
        {
            ModelBindingResult result;
            // The nested scope switches the metadata to TargetHostDTO while keeping the field and
            // model names, so the inner binder reads the same prefix. The result is taken inside
            // the scope, because disposing the scope restores the outer state, and is then copied
            // back to the outer context.
            using (bindingContext.EnterNestedScope(_metadata, bindingContext.FieldName, bindingContext.ModelName, null))
            {
                await _binder.BindModelAsync(bindingContext);
                result = bindingContext.Result;
            }
            bindingContext.Result = result;
        }
    }

    /// <summary>
    /// The row requests of the hub's TraceGraphRows read as TargetHostDTO.
    /// </summary>
    public class RowUpdateRequestConverter : JsonConverter<IRowUpdateRequest>
    {
        public override IRowUpdateRequest Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Reads the whole object as TargetHostDTO and leaves the reader past it.
            return JsonSerializer.Deserialize<TargetHostDTO>(ref reader, options);
        }

        public override void Write(Utf8JsonWriter writer, IRowUpdateRequest value, JsonSerializerOptions options)
        {
            // Casting to object makes the serializer use the runtime type, so all of the concrete
            // type's members are written rather than only the interface's, and this converter is
            // not called again.
            JsonSerializer.Serialize(writer, (object)value, options);
        }
    }
}
