/*
 * Turns one field entry from a describe response into zero or more ApiEntityField columns. The
 * field's data type string picks the shape: a single regular or list-lookup column for mapped
 * types, one currency column, a pair of name columns, one column per address sub-field found in
 * the composite metadata, or two fixed workflow columns. Every column gets a select-clause syntax
 * for requesting it and a result path for reading it back. Fields whose type matches none of these
 * yield no columns, and problems are logged as warnings rather than thrown.
 */
namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.ResultParsers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Data.Columns.Api;
    using QuasaRia.Core.Data.Columns.Api.ComponentFields;
    using QuasaRia.Core.Data.Columns.Api.Pritenex;
    using QuasaRia.Core.IoC;
    using QuasaRia.Core.Logging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class ColumnParser
    {
        #region CONSTANTS 
        
        private const string TextDataType = "Text";
        private const string LinkDataType = "Link";
        private const string SchemaLookupDataType = "Schema Lookup";
        private const string TextAreaDataType = "TextArea";
        private const string NumberDataType = "Number";
        private const string BooleanDataType = "TrueFalse";
        private const string DateDataType = "Date";
        private const string DateTimeDataType = "DateTime";
        private const string CurrencyDataType = "Currency";
        private const string NameDataType = "Name";        
        private const string EmailDataType = "Email";        
        private const string PhoneDataType = "Phone";
        private const string AddressDataType = "Address";
        private const string SchemaInLineDataType = "SchemaInLine";
        private const string SchemaListDataType = "SchemaList";
        private const string TimeDataType = "Time";
        private const string IdDataType = "Id";
        private const string BinaryDataType = "Binary";
        private const string CalendarDataType = "Calendar";
        private const string ColorDataType = "Color";
        private const string ExpressionDataType = "Expression";
        private const string LabelDataType = "Label";
        private const string MessageDataType = "Message";
        private const string ObjectDataType = "Object";
        private const string PictureDataType = "Picture";
        private const string SkipDataType = "skip";
        private const string TextEditorDataType = "TextEditor";
        private const string TranslatableTextDataType = "TranslatableText";
        private const string TranslatableTextEditorDataType = "TranslatableTextEditor";
        private const string TranslatableTextAreaDataType = "TranslatableTextArea";

        private const string ZnwWorkflowInstanceDataItemName = "znwWorkflowInstance";

        /// <summary>
        /// Types listed here become single columns with this .NET type; Number and Time are read as
        /// long. Currency, Name and Address are handled separately, and any other type, such as
        /// Binary or Picture, yields no columns unless the field is the workflow item.
        /// </summary>
        private static readonly Dictionary<string, Type> ApiEntityFieldDataTypes =
            new Dictionary<string, Type>
            {
                { IdDataType, typeof(string) },
                { TextDataType, typeof(string) },
                { LinkDataType, typeof(string) },
                { SchemaLookupDataType, typeof(string) },
                { TextAreaDataType, typeof(string) },
                { EmailDataType, typeof(string) },
                { PhoneDataType, typeof(string) },

                { DateDataType, typeof(DateTime) },
                { DateTimeDataType, typeof(DateTime) },

                { BooleanDataType, typeof(bool) },

                { NumberDataType, typeof(long)},
                { TimeDataType, typeof(long)},

            };

        private const string ShortLabelAttributeName = "ShortLabel";
        private const string CompositeFieldTypeAttributeName = "Type";
        
        /// <summary>
        /// The order of this array sets the order of the address columns; names absent from the
        /// composite metadata are logged and skipped.
        /// </summary>
        private static readonly string[] AddressSubFieldNames = 
        {
            "AddressCountry",
            "AddressState",
            "AddressGoverningDistrict",
            "AddressMajorMunicipality",
            "AddressMinorMunicipality",
            "AddressCity",
            "AddressPostalCode",
            "AddressFull"
        };

        #endregion
        public IEnumerable<ApiEntityField> ParseColumnMetaData(JToken columnMetaData, JToken? compositeFields)
        {
            var describeField = columnMetaData.ToObject<Models.PritenexDescribeField>();

            Contract.RequiresNotNullOrEmpty(describeField.DataItemName, "Expected DataItemName when deserializing describe API response but was missing.");
            Contract.RequiresNotNullOrEmpty(describeField.ShortLabel, "Expected ShortLabel when deserializing describe API response but was missing.");
            
            var result = Enumerable.Empty<ApiEntityField>();

            // A missing or empty DataItemType is treated as Text, so the type can only be blank
            // here when it is whitespace.
            var pritenexFieldType = GetFieldType(describeField);

            var pritenexColumnName = describeField.DataItemName;            

            if (!string.IsNullOrWhiteSpace(pritenexFieldType) && !string.IsNullOrWhiteSpace(pritenexColumnName))
            {
                var pritenexCaption = describeField.ShortLabel;

                // The mapped types are checked first, so ListLookupName only matters for them: a
                // Text field with ListLookupName "Status" becomes a PritenexListLookupField, while
                // a Currency field with a lookup name is still a currency column.
                if (ApiEntityFieldDataTypes.TryGetValue(pritenexFieldType, out Type dataType))
                {
                    if (!string.IsNullOrEmpty(describeField.ListLookupName))
                    {
                        result = CreateListLookupColumn(describeField, dataType);
                    }
                    else
                    { 
                        result = CreateRegularColumn(describeField, dataType);
                    }
                }
                else if (pritenexFieldType == CurrencyDataType)
                {
                    result = CreateCurrencyColumns(pritenexColumnName);
                }
                else if (pritenexFieldType == NameDataType)
                {
                    result = CreateNameColumns(pritenexColumnName);
                }
                else if (pritenexFieldType == AddressDataType)
                {
                    // The composite metadata is indexed by the field type ("Address"), not by the
                    // column name, so every address field shares the same sub-field definitions.
                    var subFieldsMetaData = compositeFields?[pritenexFieldType];
                    if (subFieldsMetaData is not null)
                    {
                        result = CreateCompositeFieldColumns(
                            pritenexColumnName, 
                            pritenexCaption, 
                            subFieldsMetaData, 
                            AddressSubFieldNames);
                    }
                    else
                    { 
                        IocContainer.Instance.Get<IOldLogger>().Warn<PritenexApiDataSource>(
                            $"Could not add columns for subfields of composite field '{pritenexColumnName}' of type '{pritenexFieldType}': no composite field meta data was found.");
                    }
                }
                else if (pritenexColumnName == ZnwWorkflowInstanceDataItemName)
                {
                    result = CreateWorkflowColumns(pritenexColumnName, pritenexCaption);
                }
            }
            else
            {
                IocContainer.Instance.Get<IOldLogger>().Warn<PritenexApiDataSource>(
                    "Could not find either column name or data type in this meta data response:" + columnMetaData);
            }
            
            // Stays an empty sequence when no branch produced columns or the name or type was
            // missing.
            return result;
        }

        private static string GetFieldType(Models.PritenexDescribeField field)
        {
            var dataType = TextDataType;
            if (!string.IsNullOrEmpty(field.DataItemType))
            {
                dataType = field.DataItemType;
            }

            return dataType;
        }

        /// <summary>
        /// nwFieldType can be null for composite sub-fields without a Type; then the .NET type
        /// alone decides. Date and DateTime both map to DateTime, but only DateTime is forced to
        /// VariantType.DateTime here.
        /// </summary>
        private static VariantType GetVariantType(string nwFieldType, Type dotNetDataType)
        {
            // Pritenex Date() serializes to "2019-10-04" while DateTime() serializes to "2019-10-10T00:00:00.0000000+07:00"
            return nwFieldType == DateTimeDataType ? VariantType.DateTime : dotNetDataType.ToVariantType();
        }

        /// <summary>
        /// The field name serves as the column name, result path and select clause alike; the
        /// caption comes from ShortLabel.
        /// </summary>
        private IEnumerable<ApiEntityField> CreateRegularColumn(
            Models.PritenexDescribeField field,
            Type dataType)
        {
            return new List<ApiEntityField>
            {
                new ()
                {
                    ColumnName = field.DataItemName,
                    Caption = field.ShortLabel,
                    DataSourceDataType = dataType,
                    VariantType = GetVariantType(field.DataItemType, dataType),
                    ResultPath = field.DataItemName,
                    SelectClauseSyntax = field.DataItemName
                }
            };
        }

        private IEnumerable<ApiEntityField> CreateListLookupColumn(
            Models.PritenexDescribeField field,
            Type dataType)
        {
            return new List<ApiEntityField>
            {
                new PritenexListLookupField()
                {
                    ColumnName = field.DataItemName,
                    Caption = field.ShortLabel,
                    DataSourceDataType = dataType,
                    VariantType = GetVariantType(field.DataItemType, dataType),
                    ResultPath = field.DataItemName,
                    SelectClauseSyntax = field.DataItemName,
                    IsMultiSelectListLookup = field.ListLookupType == ListLookupTypeMultiple,

                    ListLookupName = field.ListLookupName
                }
            };
        }

        private const string ListLookupTypeMultiple = "MULTIPLE";

        /// <summary>
        /// Currency becomes one decimal column read as a Double variant; no caption is set, and the
        /// ShortLabel is not used.
        /// </summary>
        private static IEnumerable<ApiEntityField> CreateCurrencyColumns(string columnName)
        {
            return new List<ApiEntityField>
            {
                new PritenexCurrencyField()
                {
                    ColumnName = columnName,
                    DataSourceDataType = typeof(decimal),
                    VariantType = VariantType.Double,
                    SelectClauseSyntax = columnName,
                    ResultPath = columnName                    
                }
            };
        }

        /// <summary>
        /// A name field yields two string columns without captions. For "Owner": column "Owner"
        /// selected as "Owner:NameName" and read from "OwnerName", and column "OwnerInverted"
        /// selected as "Owner:NameNameInverted" and read from "OwnerNameInverted".
        /// </summary>
        private static IEnumerable<ApiEntityField> CreateNameColumns(string columnName)
        {
            var invertedName = $"{columnName}Inverted";
            return new List<ApiEntityField>
            {
                new ApiComponentField()
                {
                    ColumnName = columnName,
                    DataSourceDataType = typeof(string),
                    VariantType = VariantType.String,
                    SelectClauseSyntax = $"{columnName}:NameName",
                    ResultPath = $"{columnName}Name",
                },
                new ApiComponentField()
                {
                    ColumnName = invertedName,
                    DataSourceDataType = typeof(string),
                    VariantType = VariantType.String,
                    SelectClauseSyntax = $"{columnName}:NameNameInverted",
                    ResultPath = $"{columnName}NameInverted",
                }
            };
        }

        /// <summary>
        /// For column "ShipTo" and sub-field "AddressCity" the result is column
        /// "ShipToAddressCity", selected as "ShipTo:AddressCity" and read from
        /// "ShipTo.AddressCity". The caption joins the parent caption and the sub-field's
        /// ShortLabel with a space, and is left unset if either is null.
        /// </summary>
        private static IEnumerable<ApiEntityField> CreateCompositeFieldColumns(
            string columnName, 
            string? columnCaption,
            JToken subFieldsMetaData, 
            string[] subFieldNames)
        {
            var result = new List<ApiEntityField>();

            foreach (var subFieldName in subFieldNames)
            {
                var subFieldMetaData = subFieldsMetaData[subFieldName];
                if (subFieldMetaData is not null)
                {
                    // A missing Type key casts to null; a null or unmapped type falls back to
                    // string, so a sub-field typed "Currency" is read as text here.
                    var nwFieldType = (string)subFieldMetaData[CompositeFieldTypeAttributeName];

                    if (nwFieldType is null || !ApiEntityFieldDataTypes.TryGetValue(nwFieldType, out Type dataType))
                    {
                        dataType = typeof(string);
                    }

                    var column = new ApiComponentField()
                    {
                        ColumnName = columnName + subFieldName,
                        DataSourceDataType = dataType,
                        VariantType = GetVariantType(nwFieldType, dataType),
                        SelectClauseSyntax = $"{columnName}:{subFieldName}",
                        ResultPath = $"{columnName}.{subFieldName}"
                    };

                    var subFieldCaption = (string)subFieldMetaData[ShortLabelAttributeName];
                    if (subFieldCaption != null && columnCaption != null)
                    {
                        column.Caption = columnCaption + " " + subFieldCaption;
                    }
                    result.Add(column);
                }
                else
                {
                    IocContainer.Instance.Get<IOldLogger>().Warn<PritenexApiDataSource>(
                        $"Could not find meta data for desired subfield '{subFieldName}' of composite column '{columnName}'.");
                }
            }
            return result;
        }

        /// <summary>
        /// The two workflow sub-columns are fixed strings and are not looked up in any metadata, so
        /// they are always produced for the workflow item.
        /// </summary>
        private IEnumerable<ApiEntityField> CreateWorkflowColumns(string columnName, string? columnCaption) 
        {
            var result = new List<ApiEntityField>();
            var workFlowColumn = CreateCompositeFieldSubColumn(columnName, columnCaption, "WorkflowCurrentState", "Current State");
            var workFlowSubColumn = CreateCompositeFieldSubColumn(columnName, columnCaption, "WorkflowCurrentStateType", "Current State Type");
            
            result.Add(workFlowColumn);
            result.Add(workFlowSubColumn);

            return result;
        }
        /// <summary>
        /// Uses the same naming as the composite columns: "wfWorkflowCurrentState", selected as
        /// "wf:WorkflowCurrentState" and read from "wf.WorkflowCurrentState", captioned
        /// "&lt;caption&gt; Current State" only when a caption exists.
        /// </summary>
        private ApiComponentField CreateCompositeFieldSubColumn(string columnName, string? columnCaption, string subfieldname, string subCaption)
        {
            var column = new ApiComponentField()
            {
                ColumnName = columnName + subfieldname,
                DataSourceDataType = typeof(string),
                VariantType = VariantType.String,
                SelectClauseSyntax = $"{columnName}:{subfieldname}",
                ResultPath = $"{columnName}.{subfieldname}"
            };

            if (columnCaption != null)
            {
                column.Caption = columnCaption + " " + subCaption;
            }

            return column;
        }
    }

}
