#pragma warning disable CS8769

namespace OpenSteam.Services
{
    internal sealed partial class PortalApiJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OpenSteam.Models.StudentVerifySubmitRequestBody> StudentVerifySubmitRequestBody
        {
            get => _StudentVerifySubmitRequestBody ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OpenSteam.Models.StudentVerifySubmitRequestBody>)Options.GetTypeInfo(typeof(global::OpenSteam.Models.StudentVerifySubmitRequestBody));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OpenSteam.Models.StudentVerifySubmitRequestBody> Create_StudentVerifySubmitRequestBody(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::OpenSteam.Models.StudentVerifySubmitRequestBody>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OpenSteam.Models.StudentVerifySubmitRequestBody>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::OpenSteam.Models.StudentVerifySubmitRequestBody> objectInfo = new()
                {
                    ObjectCreator = static () => new global::OpenSteam.Models.StudentVerifySubmitRequestBody(),
                    SerializeHandler = StudentVerifySubmitRequestBodySerializeHandler,
                    PropertyMetadataInitializer = _ => StudentVerifySubmitRequestBodyPropInit(options),
                    ConstructorAttributeProviderFactory = static () => typeof(global::OpenSteam.Models.StudentVerifySubmitRequestBody).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, [], modifiers: null),
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::OpenSteam.Models.StudentVerifySubmitRequestBody>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] StudentVerifySubmitRequestBodyPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::OpenSteam.Models.StudentVerifySubmitRequestBody),
                Converter = null,
                Getter = static obj => ((global::OpenSteam.Models.StudentVerifySubmitRequestBody)obj).IdCardImageKey,
                Setter = static (obj, value) => { ((global::OpenSteam.Models.StudentVerifySubmitRequestBody)obj).IdCardImageKey = value; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IdCardImageKey",
                JsonPropertyName = "idCardImageKey",
                AttributeProviderFactory = static () => typeof(global::OpenSteam.Models.StudentVerifySubmitRequestBody).GetProperty("IdCardImageKey", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), [], modifiers: null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::OpenSteam.Models.StudentVerifySubmitRequestBody),
                Converter = null,
                Getter = static obj => ((global::OpenSteam.Models.StudentVerifySubmitRequestBody)obj).StudentCardImageKey,
                Setter = static (obj, value) => { ((global::OpenSteam.Models.StudentVerifySubmitRequestBody)obj).StudentCardImageKey = value; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "StudentCardImageKey",
                JsonPropertyName = "studentCardImageKey",
                AttributeProviderFactory = static () => typeof(global::OpenSteam.Models.StudentVerifySubmitRequestBody).GetProperty("StudentCardImageKey", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), [], modifiers: null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::OpenSteam.Models.StudentVerifySubmitRequestBody),
                Converter = null,
                Getter = static obj => ((global::OpenSteam.Models.StudentVerifySubmitRequestBody)obj).EducationLevel,
                Setter = static (obj, value) => { ((global::OpenSteam.Models.StudentVerifySubmitRequestBody)obj).EducationLevel = value; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "EducationLevel",
                JsonPropertyName = "educationLevel",
                AttributeProviderFactory = static () => typeof(global::OpenSteam.Models.StudentVerifySubmitRequestBody).GetProperty("EducationLevel", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), [], modifiers: null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::OpenSteam.Models.StudentVerifySubmitRequestBody),
                Converter = null,
                Getter = static obj => ((global::OpenSteam.Models.StudentVerifySubmitRequestBody)obj).SchoolName,
                Setter = static (obj, value) => { ((global::OpenSteam.Models.StudentVerifySubmitRequestBody)obj).SchoolName = value; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SchoolName",
                JsonPropertyName = "schoolName",
                AttributeProviderFactory = static () => typeof(global::OpenSteam.Models.StudentVerifySubmitRequestBody).GetProperty("SchoolName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), [], modifiers: null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::OpenSteam.Models.StudentVerifySubmitRequestBody),
                Converter = null,
                Getter = static obj => ((global::OpenSteam.Models.StudentVerifySubmitRequestBody)obj).StudentNo,
                Setter = static (obj, value) => { ((global::OpenSteam.Models.StudentVerifySubmitRequestBody)obj).StudentNo = value; },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "StudentNo",
                JsonPropertyName = "studentNo",
                AttributeProviderFactory = static () => typeof(global::OpenSteam.Models.StudentVerifySubmitRequestBody).GetProperty("StudentNo", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), [], modifiers: null),
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info4);

            return properties;
        }

        private void StudentVerifySubmitRequestBodySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::OpenSteam.Models.StudentVerifySubmitRequestBody? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_idCardImageKey, value.IdCardImageKey);
            writer.WriteString(PropName_studentCardImageKey, value.StudentCardImageKey);
            writer.WriteString(PropName_educationLevel, value.EducationLevel);
            writer.WriteString(PropName_schoolName, value.SchoolName);
            writer.WriteString(PropName_studentNo, value.StudentNo);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OpenSteam.Models.TrtcCredentials> TrtcCredentials
        {
            get => _TrtcCredentials ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OpenSteam.Models.TrtcCredentials>)Options.GetTypeInfo(typeof(global::OpenSteam.Models.TrtcCredentials));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OpenSteam.Models.TrtcCredentials> Create_TrtcCredentials(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::OpenSteam.Models.TrtcCredentials>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OpenSteam.Models.TrtcCredentials>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::OpenSteam.Models.TrtcCredentials> objectInfo = new()
                {
                    ObjectCreator = static () => new global::OpenSteam.Models.TrtcCredentials(),
                    SerializeHandler = TrtcCredentialsSerializeHandler,
                    PropertyMetadataInitializer = _ => TrtcCredentialsPropInit(options),
                    ConstructorAttributeProviderFactory = static () => typeof(global::OpenSteam.Models.TrtcCredentials).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, [], modifiers: null),
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::OpenSteam.Models.TrtcCredentials>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
