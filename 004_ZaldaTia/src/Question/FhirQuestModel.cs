/*
 * Builds a data-entry form and a FHIR QuestionnaireResponse from a FHIR Questionnaire in JSON.
 * Parse deserializes the document against the schema from FhirMeta and clones it into this model
 * under the ResponseMeta schema. It then walks the item array with CreateItem to build one
 * MultiPageModel: inputs bind to per-linkId groups under :form, choice options are stored under
 * :options, and enableWhen rules become enabler expressions. PostParse then rewrites the header
 * fields into response form. FormDone copies the collected :form data into answer groups on the
 * item tree, and GetResponseString serializes the model as JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using VelriRen;
using VelriRen.Data;
using VelriRen.Data.Node;
using VelriRen.Log;
using VelriRen.Data.Model;
using VelriRen.UI;
using VelriRen.UI.Model;

namespace ZaldaTia.Question
{
    /**
     * Parsing of FHIR Questionnaire data using a DataModel,
     * see https://www.hl7.org/fhir/questionnaire.html
     * 
     * Specifically: Parse data from a FHIR Questionnaire into a DataModel that can be used by a FormHandler,
     * enabling data collection matching the Questionnaire.
     * 
     * Also, update the FHIR Questionnaire into a FHIR QuestionnaireResponse document with the data collected
     * 
     * Also, extracts a MetaGroupNode of all items enableWhen parameters
     */

    public class FhirQuestModel : ModelHandle
    {
        // Add text element in FHIR QuestionnaireResponse, breaking compliance with FHIR responses
        public static readonly bool TEXT_IN_RESPONSE = false;

        /// <summary>
        /// Render size given to generated groups, labels, toggles and numeric inputs; choice items
        /// and string inputs are switched to the expansive size instead.
        /// </summary>
        public static readonly int FORMGEN_RENDERSIZE = ViewItem.RENDERSIZE_MEDIUM;

        /// <summary>
        /// One serializer serves the Questionnaire parse, the trace dumps and the final response
        /// output, so the meta options set in the constructor apply to all of them.
        /// </summary>
        private IDataSerializer jsonParser;
        /// <summary>
        /// Questionnaire schema from FhirMeta, built once per instance and read only by Parse.
        /// </summary>
        private MetaGroupNode fhirQuestMeta;

        // Parsed FHIR Questionnaire is held in a single MultiPage model
        // ModelHandle level items are renderable
        private MultiPageModel form;

        /// <summary>
        /// False until a parse has added the "form" group, that is when there is no data or no form
        /// child. After that it is the form group's own validity against the per-linkId meta that
        /// CreateItem built.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (data == null || data.GetChildCount("form") == 0)
                    return false;
                return data.GetGroupNode("form").IsValid;
            }
        }

        /**
         * @param logger for logging and message retrieval
         */
        public FhirQuestModel(Logger logger) : base(logger, 32)
        {
            // Policy for nodes the meta does not declare; the same drop-all policy is passed again
            // when the cloned Questionnaire is added in Parse.
            this.UnknownDataPolicy = MetaNode.UNKNOWN_DROP_ALL;

            // Use JSON as FHIR interchange format
            jsonParser = new JsonSerializer();
            // The flags are combined bitwise and set once here, before the first DeSerialize call.
            jsonParser.SetMetaOptions(MetaFlags.SELECTED_ONLY | MetaFlags.GROUPARRAY_EXCEPTION);

            // The schema is built eagerly so every Parse call reuses the same tree.
            fhirQuestMeta = FhirMeta();
        }

        /// <summary>
        /// Null until Parse gets past deserialization; the form is assigned before its pages are
        /// built, so after a failed build it can hold a partial page list.
        /// </summary>
        public FormModel GetForm()
        {
            return form;
        }

        /**
         * Parse FHIR Questionnaire in JSON format, populate data model
         * populate this instance validation DataModel
         */
        public bool Parse(TextReader tr)
        {
            // A non-null contextNodes is treated as a sign of an earlier parse, so a second call
            // returns false and leaves the existing model and form as they are.
            if (contextNodes != null) // Already parsed
                return false;

            // Parse and check Questionnaire document, uses FHIR Questionnaire meta tree
            ParseResult result = jsonParser.DeSerialize(tr, fhirQuestMeta);
            // Deserialization problems are only logged as warnings; parsing goes on as long as
            // some data came back, and only a null result aborts.
            foreach (LogEvent le in result.Errors)
                log.Warn(le.Event, le.Exception);
            if (result.Data == null)
            {
                log.Warn("FHIR parsing failed, no data found");
                return false;
            }

            // prepare response structures
            metaData.PutNode(ResponseMeta());
            // The response schema is installed first, then the parsed Questionnaire is cloned and
            // added under it with the drop-all policy, so this model's data becomes the body of
            // the QuestionnaireResponse; result.Data itself is still read below through qHandle.
            CloneNodes cloner = new CloneNodes(result.Data);
            cloner.Execute(log);
            data.AddNode(cloner.Result, true, MetaNode.UNKNOWN_DROP_ALL);

            // Choice options and per-item form meta are gathered in optionsNode and formMeta
            // during the item walk and attached to the model only after the whole walk succeeds.
            metaData.PutNode(new MetaGroupNode("options", MetaNode.CARD_INSTANCE));
            IGroupNode optionsNode = new DataGroupNode("options");
            MetaGroupNode formMeta = new MetaGroupNode("form", MetaNode.CARD_INSTANCE);

            // Reads come from the parsed Questionnaire tree rather than from the response copy in
            // the model; PostParse receives this same handle.
            IDataHandle qHandle = new BasicHandle(result.Data);

            // Create single MultiPage model containing all questions as ViewItems
            form = new MultiPageModel(qHandle.GetString("id"), log, ":form");
            // Empty when the Questionnaire has no title; the same label is reused for pages built
            // from standalone items.
            form.Label = qHandle.GetString("title", "");
            log.Info("FHIR parsing successful, Questionnaire $", form.Label);

            try 
            { 
                // extract FHIR item array
                IDataHandle iHandle = qHandle.GetHandle("item");

                // Iterate over FHIRQuest item array, create FormPage(s) with content
                // Produce form meta data, options and ViewItem tree
                while (iHandle.HasNode)
                {
                    // FHIR Questionnaire item is a group, create FormPage
                    if (iHandle.GetString("type") == "group")
                    {
                        // A top-level group item becomes one page that takes the group's linkId,
                        // text and enableWhen, and each of its child items is built by CreateItem
                        // into that page. The group itself gets no ViewGroup and no form meta, so
                        // it holds no data.
                        String pageName = iHandle.GetString("linkId");
                        log.Debug("Creating FormPage for group with linkId $", pageName);
                        FormPage page = new FormPage(pageName);
                        page.Label = iHandle.GetString("text", "");
                        page.EnablerExpr = GetEnablerExpr(iHandle);

                        // Construct ViewItems tree, iterate over all sub items, create node/ViewItems
                        IDataHandle gHandle = iHandle.GetHandle("item");
                        while (gHandle.HasNode)
                        {
                            // info is true here, so each child may set the page's Info text, and a
                            // later child overwrites the text set by an earlier one.
                            CreateItem(gHandle, page, formMeta, optionsNode, true);
                            gHandle.NextNode();
                        }
                        this.form.AddItem(page);
                    }
                    else
                    {
                        // Standalone FHIR item, no group, create FormPage for item
                        String pageName = iHandle.GetString("linkId");
                        // A top-level non-group item gets its own page labelled with the
                        // Questionnaire title, and CreateItem builds the item and any nested items
                        // into it. For example, two top-level boolean items give two pages, each
                        // holding one toggle.
                        log.Debug("Creating FormPage for item with linkId $", pageName);
                        FormPage page = new FormPage(pageName);
                        page.Label = form.Label;
                        page.EnablerExpr = GetEnablerExpr(iHandle);

                        // Construct ViewItems tree
                        CreateItem(iHandle, page, formMeta, optionsNode, true);
                        this.form.AddItem(page);
                    }

                    // Next FHIR item
                    iHandle.NextNode();
                }

                // Add remaining content nodes to initiated DataModel
                data.AddNode(optionsNode, false, MetaNode.UNKNOWN_ERROR);
                // Order matters here: options data, the flat per-linkId form meta and an empty
                // form group are added first, and only then does InitHandle set up this handle
                // over the finished model.
                metaData.PutNode(formMeta);    // add these nodes to data model meta data
                data.AddNode(new DataGroupNode("form"), true, MetaNode.UNKNOWN_ERROR); // Add root form group for Form data

                // Initiate and populate ModelHandle, here "this"
                InitHandle();
                // Header rewriting runs after InitHandle, following PostParse's own rule that it
                // be called once nodes and meta are final.
                PostParse(qHandle);

                log.Info("DataModel initialized from parsing FHIR Questionnaire");

                // form Connect sets form reference and connects form to nodes in this ModelHandle
                form.DataCon(this, null);

                // log questionnaire if trace log level is set
                if(log.IsLevel(Logger.LOG_TRACE))
                {
                    // Trace dump: the whole model is serialized into an in-memory buffer, rewound
                    // to the start and read back as one string for the trace log, followed by the
                    // form tree.
                    MemoryStream buf = new MemoryStream();
                    TextWriter tw = new StreamWriter(buf);
                    SerializeModel(jsonParser, tw);
                    buf.Flush();
                    buf.Seek(0, SeekOrigin.Begin);
                    StreamReader reader = new StreamReader(buf);
                    log.Log(Logger.LOG_TRACE, reader.ReadToEnd(), null, 0);
                    form.LogForm();
                }

                // Success is reported only after DataCon has bound the form to this model.
                return true;
            }
            catch (Exception e)
            {
                // Any exception from the item walk ends up here, including FormatException for
                // unsupported item or answerOption types and InvalidOperationException from an
                // enableWhen with no recognised answer. Nodes added before the try, such as the
                // response meta and the cloned Questionnaire, remain in the model.
                log.Error("Error constructing form from FHIR data: " + e.Message, e);
                return false;
            }
        }

        /**
         * Update FHIR Document into QuestinnaireResponse
         * Must be called after any Nodes or Meta in this instance are changed
         */
        protected virtual void PostParse(IDataHandle fhirHandle)
        {
            // All header changes go into one transaction committed at the end. For example,
            // Questionnaire id "q1" gives questionnaire "Questionnaire/q1", and authored gets the
            // current local time with milliseconds and UTC offset.
            StartTransaction();

            // set questionnaire
            SetValue("questionnaire", "Questionnaire/" + fhirHandle.GetString("id"));

            // Handle timestamps, ideally model be timestamped at start of Questionnaire completion (see SetTimestamp method)
            SetValue("authored", DateTimeOffset.Now.ToString("yyyy-MM-dd'T'HH':'mm':'ss.fffzzz"));

            // No id allowed in response
            RemoveValue("id");

            // patient present in HL7 document ?
            String patientId = fhirHandle.GetString("patient");
            // A patient value such as "p7" becomes "Patient/p7" in both source/reference and
            // subject/reference, and the flat patient field is removed. Without it only an error
            // is logged, and the other header changes are still committed.
            if (patientId != null)
            {
                SetValue("source/reference", "Patient/" + patientId);
                SetValue("subject/reference", "Patient/" + patientId);
                RemoveValue("patient");
            }
            else
                log.Error("Missing patient in Questionnaire");

            CommitTransaction();
        }

        /// <summary>
        /// Replaces the authored value written by PostParse, in the same format; it writes through
        /// the handle that Parse initializes, so it belongs after Parse.
        /// </summary>
        public void SetTimestamp(DateTimeOffset ts)
        {
            StartTransaction();
            SetValue("authored", ts.ToString("yyyy-MM-dd'T'HH':'mm':'ss.fffzzz"));
            CommitTransaction();
        }

        /// <summary>
        /// Copies the current form data into the response: data found under ":form" by linkId is
        /// written as answer groups on the matching items. Existing answers are cleared first, so
        /// calling this again replaces earlier answers instead of adding to them.
        /// </summary>
        public void FormDone(bool finished)
        {
            log.Info("Copy form data into FHIR Response document");
            IDataHandle handle = GetHandle("item");
            IDataHandle formHandle = GetHandle(":form");
            log.Debug("Form has # items", null, handle.TotalNodes);
            CopyAnswers(handle, formHandle);

            // log questionnaire if trace log level is set
            if (log.IsLevel(Logger.LOG_TRACE))
            {
                // Same trace dump as in Parse, now showing the item tree with the copied answers.
                MemoryStream buf = new MemoryStream();
                TextWriter tw = new StreamWriter(buf);
                SerializeModel(jsonParser, tw);
                buf.Flush();
                buf.Seek(0, SeekOrigin.Begin);
                StreamReader reader = new StreamReader(buf);
                log.Log(Logger.LOG_TRACE, reader.ReadToEnd(), null, 0);
                form.LogForm();
            }
        }

        /**
         * Marshall data as FHIR JSON
         */
        public String GetResponseString()
        {
            // With TEXT_IN_RESPONSE false, item/text is removed from the model itself in a
            // committed transaction, so the question texts stay removed for any later call as
            // well.
            if (!TEXT_IN_RESPONSE)
            {
                StartTransaction();
                RemoveValue("item/text");
                CommitTransaction();
            }

            // The root group is serialized into a memory buffer, rewound and read back as the JSON
            // string, which is logged at info level before being returned.
            MemoryStream buf = new MemoryStream();
            TextWriter tw = new StreamWriter(buf);

            jsonParser.Serialize(data.GetGroupNode(""), tw);

            buf.Flush();
            buf.Seek(0, SeekOrigin.Begin);
            StreamReader reader = new StreamReader(buf);
            String dataString = reader.ReadToEnd();
            log.Info(dataString);
            return dataString;
        }

        // depth first search setting user data in nodes
        private void CopyAnswers(IDataHandle itemHandle, IDataHandle formHandle)
        {
            // First pass: strip every answer group from each item at this level, so no earlier
            // answers survive into the second pass.
            itemHandle.StartTransaction();
            itemHandle.ResetNode();
            while (itemHandle.HasNode)
            {
                // remove answers in records
                itemHandle.RemoveNodes("answer");
                itemHandle.NextNode();
            }
            itemHandle.CommitTransaction();

            // Second pass: ResetNode brings the handle back to the first item after the first pass
            // ran it to the end. Then each item gets its answers, and CopyItemAnswers recurses
            // into nested item arrays, which get the same two passes.
            itemHandle.StartTransaction();
            itemHandle.ResetNode();
            while (itemHandle.HasNode)
            {
                // Copy data to answers in records
                CopyItemAnswers(itemHandle, formHandle);

                // get next page
                itemHandle.NextNode();
            }

            itemHandle.CommitTransaction();
        }

        /// <summary>
        /// Form meta is one flat level keyed by linkId, because CreateItem passes the same meta
        /// down to nested items, so an item at any depth is looked up by linkId directly under the
        /// form data.
        /// </summary>
        private void CopyItemAnswers(IDataHandle item, IDataHandle formData)
        {
            // if data is present for item, add as answer
            String linkId = item.GetString("linkId");
            IList<IDataNode> nodes = formData.GetClonedNodes(linkId);
            // Exactly one matching group is expected. No match, as for group and display items
            // that have no form meta, or several matches leave the item without answers.
            if (nodes != null && nodes.Count == 1)
            {
                // each linkId has 1 item
                IGroupNode g = nodes[0].GetGroupNode();
                // The list is cleared and reused to collect the group's children, and each child
                // becomes its own answer group. For example, a repeating choice holding two
                // valueCoding children yields two answers, and a boolean yields one answer with
                // valueBoolean.
                nodes.Clear();
                g.GetChildNodes(nodes);
                if (log.IsLevel(Logger.LOG_TRACE))
                    log.Log(Logger.LOG_TRACE, "Copy " + nodes.Count + " answers to item " + linkId, null, 0);
                foreach (IDataNode n in nodes)
                {
                    // An empty valueString is turned into a null value, so a blank text field
                    // carries no empty string into the response; the answer group is still added.
                    if (n.Name == "valueString") // remove empty string nodes instead of setting value null
                    { 
                        IValueNode vNode = n.GetValueNode();
                        if (vNode.Value != null && vNode.Value.ToString() == "")
                            vNode.Value = null;
                    }
                    item.AddNode(new DataGroupNode("answer", new List<IDataNode>() { n }));
                }
            }
            else if (log.IsLevel(Logger.LOG_TRACE))
                log.Log(Logger.LOG_TRACE, "No data node found for item " + linkId, null, 0);

            // recursive sub items
            IDataHandle subItems = item.GetHandle("item");
            // Nested items recurse with the same form data, and CopyAnswers clears and fills that
            // nested level.
            if (subItems.HasNode)
                CopyAnswers(subItems, formData);
        }

        /// <summary>
        /// Turns an item's enableWhen into an expression over form paths, or null when there is
        /// none; only the entry the handle starts on, the first one, is read. For example, question
        /// "q1", operator "=" and answerBoolean true give :form/q1/valueBoolean = true, and
        /// answerString "yes" gives :form/q1/valueString = "yes".
        /// </summary>
        private String GetEnablerExpr(IDataHandle fhirHandle)
        {
            String enabler = null;
            IDataHandle enablersHandle = fhirHandle.GetHandle("enableWhen");
            if (enablersHandle.HasNode)
            {
                StringBuilder esb = new StringBuilder();
                esb.Append(":form/").Append(enablersHandle.GetString("question")).Append("/");
                String operator_ = enablersHandle.GetString("operator");
                // Answer fields are tried in a fixed order: boolean, decimal, integer, string,
                // coding. The first one present decides the value name and how the literal is
                // written.
                if (enablersHandle.HasValue("answerBoolean"))
                {
                    esb.Append("valueBoolean ").Append(operator_).Append(" ");
                    esb.Append(enablersHandle.GetBoolean("answerBoolean") ? "true" : "false");
                }
                else if (enablersHandle.HasValue("answerDecimal"))
                {
                    esb.Append("valueDecimal ").Append(operator_).Append(" ");
                    esb.Append(enablersHandle.GetDouble("answerDecimal"));
                }
                else if (enablersHandle.HasValue("answerInteger"))
                {
                    esb.Append("valueInteger ").Append(operator_).Append(" ");
                    esb.Append(enablersHandle.GetInt("answerInteger"));
                }
                else if (enablersHandle.HasValue("answerString"))
                {
                    esb.Append("valueString ").Append(operator_).Append(" ");
                    esb.Append("\"").Append(enablersHandle.GetString("answerString")).Append("\"");
                }
                else if (enablersHandle.HasValue("answerCoding"))
                {   // Hack, using the 1st code of a Coding for compare !!
                    // For a Coding only its code is compared, against the code under the stored
                    // valueCoding.
                    esb.Append("valueCoding/code ").Append(operator_).Append(" ");
                    esb.Append("\"").Append(enablersHandle.GetString("answerCoding/code")).Append("\"");
                }
                else
                {
                    // An enableWhen with none of these answer fields aborts the whole form build;
                    // Parse catches this and returns false.
                    throw new InvalidOperationException("No supported answer type found for enableWhen");
                }
                enabler = esb.ToString();
                log.Debug("EnablerExpr $", enabler);
            }
            return enabler;
        }

        // Create an Input item from item data in FHIR document and add to parent view item group
        // Support FHIR types: group, display, choice, boolean, decimal, integer, string
        // Supported FHIR attributes: linkId, text, type, required, repeats
        // Supported FHIR choice fields: answerOption[valueCoding[code, display], valueInteger, valueString]
        // Supported FHIR display fields: text
        // Unsupported FHIR types: date, dateTime, quantity, reference and time
        private void CreateItem(IDataHandle fhirHandle, ViewGroup form, MetaGroupNode meta, IGroupNode options, bool info)
        {
            String linkId = fhirHandle.GetString("linkId");
            String type = fhirHandle.GetString("type");
            if (log.IsDebug())
                log.Debug("Creating ViewItem for linkId " + linkId + " - type " + type);


            // question specifications
            StringBuilder valueItem = new StringBuilder(linkId);
            // REPEAT_NONE serves as the not-required value here. A missing "required" counts as
            // true, so an item is required unless the Questionnaire says false, and the two scopes
            // are OR-ed into each value node's flags.
            int metaScope = MetaNode.REPEAT_NONE;
            if (fhirHandle.GetBoolean("required", true))
                metaScope = MetaNode.REQUIRED;
            // repeats maps to REPEAT_TRUE, which also makes choice items multi-select.
            int repeatScope = MetaNode.REPEAT_NONE;
            if (fhirHandle.GetBoolean("repeats", false))
                repeatScope = MetaNode.REPEAT_TRUE;

            // create form item and manage meta data so it matches question definition
            // Ignore FHIR attributes: maxLength
            if (type.Equals("group", StringComparison.InvariantCultureIgnoreCase))
            {
                // A nested group becomes a ViewGroup in the current parent and replaces the parent
                // for the rest of this call, so the child items built at the end land inside it.
                // It gets no form meta, so it holds no data.
                ViewGroup group = new ViewGroup(linkId);
                group.Label = fhirHandle.GetString("text");
                group.RenderSize = FORMGEN_RENDERSIZE;
                group.EnablerExpr = GetEnablerExpr(fhirHandle);
                form.AddItem(group);
                form = group;                 // new group is form provider for the enclosed items
            }
            else if (type.Equals("display", StringComparison.InvariantCultureIgnoreCase))
            {
                // Display items are text-only labels with no meta and no data node; their child
                // items are still built into the same parent.
                LabelItem label = new LabelItem(linkId, null);
                label.Label = fhirHandle.GetString("text");
                label.RenderSize = FORMGEN_RENDERSIZE;
                label.EnablerExpr = GetEnablerExpr(fhirHandle);
                form.AddItem(label);
            }
            else if (type.Equals("choice", StringComparison.InvariantCultureIgnoreCase))
            {
                // Info is set on the parent container, so when several inputs share a parent, the
                // last one built decides its text.
                if (info)
                    form.Info = LibStrings.common_form_choice;

                // get enabled types from option list
                IList<IDataNode> options_all = fhirHandle.GetClonedNodes("answerOption");
                if (options_all.Count == 0)
                    throw new FormatException("choice item must have one answerOption array");

                List<IDataNode> options_used = new List<IDataNode>();
                foreach (IDataNode optionsGroup in options_all)
                    optionsGroup.GetChildNodes(options_used);

                // extract type, enablers, initial
                if (options_used.Count == 0)
                    throw new FormatException("choice item must have at least one answerOption");

                // The first option's name sets the type for the whole choice; later options are
                // not compared with it.
                String typeName = options_used[0].Name;
                log.Debug("choice has # options of type $", typeName, options_used.Count);

                // In use enablers to options
                options.AddNode(new DataGroupNode(linkId, options_used), false, MetaNode.UNKNOWN_ERROR);

                // meta group for elected enabler
                MetaGroupNode optionMeta = new MetaGroupNode(linkId, MetaNode.REQUIRED);
                // The choice writes into the linkId group itself rather than a value path, and it
                // reads its list from :options/<linkId>/<type>, e.g. :options/colour/valueCoding
                // for a coded choice with linkId colour. The group is always required, while the
                // value node under it carries metaScope and repeatScope.
                ObjectChoiceItem choice = new ObjectChoiceItem(linkId, valueItem.ToString(), repeatScope == MetaNode.REPEAT_TRUE);
                choice.Label = fhirHandle.GetString("text");
                choice.RenderSize = ViewItem.RENDERSIZE_EXPANSIVE;
                choice.EnablerExpr = GetEnablerExpr(fhirHandle);
                choice.OptionsPath = ":options/" + linkId + "/" + typeName;

                // For codings the display text serves as both the label and the id of each option.
                if (typeName == "valueCoding")     // id,label to display
                {
                    optionMeta.PutNode(new MetaGroupNode(typeName, metaScope | repeatScope));
                    choice.LabelPath = "display";
                    choice.IdPath = "display";
                }
                else if (typeName == "valueInteger")
                {
                    optionMeta.PutNode(new MetaItemNode(typeName, MetaType.INTEGER, metaScope | repeatScope));
                }
                else if (typeName == "valueString")
                {
                    optionMeta.PutNode(new MetaItemNode(typeName, MetaType.STRING, metaScope | repeatScope));
                }

                else
                    throw new FormatException("choice has unsupported answerOption type " + typeName);

                meta.PutNode(optionMeta);

                form.AddItem(choice);
            }
                
            else if( type.Equals("boolean", StringComparison.InvariantCultureIgnoreCase))
            {
                // prepare metanodes for value container and boolean value
                MetaGroupNode compMeta = new MetaGroupNode(linkId, MetaNode.REQUIRED);
                // The container group is always required, whether a value must be present follows
                // metaScope, and repeats allows several valueBoolean entries; the toggle binds to
                // <linkId>/valueBoolean.
                MetaItemNode valueMeta = new MetaItemNode("valueBoolean", MetaType.BOOLEAN, metaScope | repeatScope);
                compMeta.PutNode(valueMeta);
                meta.PutNode(compMeta);

                ToggleItem boolAnswer = new ToggleItem(linkId, valueItem.ToString() + "/valueBoolean");
                boolAnswer.Label = fhirHandle.GetString("text");
                boolAnswer.RenderSize = FORMGEN_RENDERSIZE;
                boolAnswer.EnablerExpr = GetEnablerExpr(fhirHandle);
                form.AddItem(boolAnswer);
            }
            else
            {
                // prepare metanodes for value containe and value according to question type
                MetaGroupNode compMeta = new MetaGroupNode(linkId, MetaNode.REQUIRED);
                MetaDataType valueMetaType;

                // The value name chosen here is appended to the linkId to form the input's data
                // path; for example, linkId "age" with type integer binds to "age/valueInteger".
                if (type.Equals("decimal", StringComparison.InvariantCultureIgnoreCase)) 
                {
                    valueMetaType = MetaType.DOUBLE;
                    compMeta.PutNode(new MetaItemNode("valueDecimal", MetaType.DOUBLE, metaScope | repeatScope));
                    valueItem = valueItem.Append("/valueDecimal");
                }

                else if (type.Equals("integer", StringComparison.InvariantCultureIgnoreCase))
                {
                    valueMetaType = MetaType.INTEGER;
                    compMeta.PutNode(new MetaItemNode("valueInteger", MetaType.INTEGER, metaScope | repeatScope));
                    valueItem = valueItem.Append("/valueInteger");
                }
                else if (type.Equals("string", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Strings use their own default: without an explicit "required": true they are
                    // optional, while other types without the flag stay required. For example,
                    // {"type":"string"} first gets REQUIRED above and is reset to REPEAT_NONE
                    // here.
                    valueMetaType = MetaType.STRING;
                    // all text fields implicitly required since data object is created even when empty
                    if(!fhirHandle.GetBoolean("required", false))
                        metaScope = MetaNode.REPEAT_NONE;
                    compMeta.PutNode(new MetaItemNode("valueString", MetaType.STRING, metaScope | repeatScope));
                    valueItem = valueItem.Append("/valueString");
                }
                else
                    throw new FormatException("Invalid question type " + type);

                meta.PutNode(compMeta);

                // create item and add to form/provider
                DataItem item = new DataItem(linkId, valueItem.ToString());
                item.Label = fhirHandle.GetString("text");
                item.EnablerExpr = GetEnablerExpr(fhirHandle);
                // String inputs are widened to the expansive size, while numeric inputs keep the
                // default size and get a message for unparsable input instead.
                item.RenderSize = FORMGEN_RENDERSIZE;
                // set invalid info strings for numeric types
                if (valueMetaType == MetaType.STRING)
                    item.RenderSize = ViewItem.RENDERSIZE_EXPANSIVE;
                else if (valueMetaType == MetaType.DOUBLE)
                    item.InvalidString = LibStrings.common_form_invalidnum;
                else if (valueMetaType == MetaType.INTEGER)
                    item.InvalidString = LibStrings.common_form_invalidint;
                if (info)
                {
                    // The parent's Info hint follows the input type: required string, optional
                    // string or numeric. The metaScope checked here is the value after the string
                    // reset above.
                    if (valueMetaType == MetaType.STRING && metaScope == MetaNode.REQUIRED)
                        form.Info = LibStrings.common_form_text;
                    else if (valueMetaType == MetaType.STRING)
                        form.Info = LibStrings.common_form_optional;
                    else // numeric
                        form.Info = LibStrings.common_form_numeric;
                }
                form.AddItem(item);
            }

            // traverse child items
            IDataHandle childItem = fhirHandle.GetHandle("item");
            // Child items of any type are built recursively with the same meta and options, so
            // every linkId shares one flat meta level. After a group branch they go into the new
            // ViewGroup, otherwise into the same parent as this item.
            while (childItem.HasNode)
            {
                CreateItem(childItem, form, meta, options, info);
                childItem.NextNode();
            }
        }

        /**
         * Meta data for parsing FHIR Questionnaire JSON data, parses all attributes needed to populate a DataModel in this class
         */
        private MetaGroupNode FhirMeta()
        {
           // Schema for one Questionnaire item: linkId and type are required, answerOption and
           // enableWhen are repeating groups, and valueCoding and answerCoding are single nested
           // groups.
           MetaGroupNode itemMeta = new MetaGroupNode("item", MetaNode.REPEAT_TRUE, false, false,
                (new List<MetaNode>() {
                    new MetaItemNode("linkId", MetaType.STRING, MetaNode.REQUIRED),
                    new MetaItemNode("text", MetaType.STRING),
                    new MetaItemNode("type", MetaType.STRING, MetaNode.REQUIRED),
                    new MetaItemNode("required", MetaType.BOOLEAN),
                    new MetaItemNode("repeats", MetaType.BOOLEAN),
                    new MetaGroupNode("answerOption", MetaNode.REPEAT_TRUE, false, false,
                        (new List<MetaNode>() {
                            new MetaItemNode("valueInteger", MetaType.INTEGER),
                            new MetaItemNode("valueString", MetaType.STRING),
                            new MetaGroupNode("valueCoding", MetaNode.REPEAT_NONE, false, false,
                                (new List<MetaNode>() {
                                    new MetaItemNode("code", MetaType.STRING, MetaNode.REQUIRED),
                                    new MetaItemNode("display", MetaType.STRING, MetaNode.REQUIRED)
                                }))
                            })),
                    new MetaGroupNode("enableWhen", MetaNode.REPEAT_TRUE, false, false,
                        (new List<MetaNode>() {
                            new MetaItemNode("question", MetaType.STRING, MetaNode.REQUIRED),
                            new MetaItemNode("operator", MetaType.STRING, MetaNode.REQUIRED),
                            new MetaItemNode("answerBoolean", MetaType.BOOLEAN),
                            new MetaItemNode("answerDecimal", MetaType.DOUBLE),
                            new MetaItemNode("answerInteger", MetaType.INTEGER),
                            new MetaItemNode("answerString", MetaType.STRING),
                            new MetaGroupNode("answerCoding", MetaNode.REPEAT_NONE, false, false,
                                (new List<MetaNode>() {
                                    new MetaItemNode("code", MetaType.STRING, MetaNode.REQUIRED),
                                    new MetaItemNode("display", MetaType.STRING)
                                }))
                            }))
                    }));
            // Adding the item meta to itself lets nested "item" arrays at any depth parse with
            // this same schema.
            itemMeta.PutNode(itemMeta);

            // Root of the Questionnaire schema is the unnamed top-level object. resourceType, id
            // and status are marked required, while the other header fields carry no required
            // flag.
            MetaGroupNode fhirQuestMeta = new MetaGroupNode("", MetaNode.REQUIRED, false, false, null);
            fhirQuestMeta.PutNode(new MetaItemNode("resourceType", MetaType.STRING, MetaNode.REQUIRED));
            fhirQuestMeta.PutNode(new MetaItemNode("id", MetaType.STRING, MetaNode.REQUIRED));
            fhirQuestMeta.PutNode(new MetaGroupNode("meta", MetaNode.REPEAT_NONE, false, false,
                (new List<MetaNode>()
                {
                    new MetaItemNode("lastUpdated", MetaType.STRING),
                    new MetaItemNode("versionId", MetaType.STRING)
                })));
            fhirQuestMeta.PutNode(new MetaItemNode("version", MetaType.STRING));
            fhirQuestMeta.PutNode(new MetaItemNode("name", MetaType.STRING));
            fhirQuestMeta.PutNode(new MetaItemNode("title", MetaType.STRING));
            // derivedFrom is a repeating list of strings.
            fhirQuestMeta.PutNode(new MetaItemNode("derivedFrom", MetaType.STRING,
                MetaNode.REPEAT_TRUE, 0, false, null));
            fhirQuestMeta.PutNode(new MetaItemNode("status", MetaType.STRING, MetaNode.REQUIRED));
            fhirQuestMeta.PutNode(new MetaItemNode("experimental", MetaType.BOOLEAN));
            fhirQuestMeta.PutNode(new MetaItemNode("date", MetaType.STRING));
            fhirQuestMeta.PutNode(new MetaItemNode("publisher", MetaType.STRING));
            fhirQuestMeta.PutNode(new MetaItemNode("description", MetaType.STRING));
            fhirQuestMeta.PutNode(new MetaItemNode("purpose", MetaType.STRING));
            fhirQuestMeta.PutNode(new MetaItemNode("approvalDate", MetaType.STRING));
            // extension is a repeating group with no declared children.
            fhirQuestMeta.PutNode(new MetaGroupNode("extension", MetaNode.REPEAT_TRUE));
            fhirQuestMeta.PutNode(new MetaItemNode("patient", MetaType.STRING));
            fhirQuestMeta.PutNode(new MetaItemNode("carePlan", MetaType.STRING));
            fhirQuestMeta.PutNode(new MetaItemNode("template", MetaType.BOOLEAN));
            fhirQuestMeta.PutNode(itemMeta);
            return fhirQuestMeta;
        }

        /**
         * Meta data for updating a FHIR QuestinonaireResponse
         * Holding all elements needed to populate model from parsed FHIR Questionnaire
         */
        private MetaGroupNode ResponseMeta()
        {
            // Response item schema: linkId and optional text are kept, and each answer group holds
            // one of the value types that CreateItem binds and CopyItemAnswers copies.
            MetaGroupNode itemMeta = new MetaGroupNode("item", MetaNode.REPEAT_TRUE, false, false,
                (new List<MetaNode>() {
                    new MetaItemNode("linkId", MetaType.STRING, MetaNode.REQUIRED),
                    new MetaItemNode("text", MetaType.STRING),
                    new MetaGroupNode("answer", MetaNode.REPEAT_TRUE, false, false,
                        (new List<MetaNode>() {
                            new MetaItemNode("valueBoolean", MetaType.BOOLEAN),
                            new MetaItemNode("valueInteger", MetaType.INTEGER),
                            new MetaItemNode("valueDecimal", MetaType.DOUBLE),
                            new MetaItemNode("valueString", MetaType.STRING),
                            new MetaGroupNode("valueCoding", MetaNode.REPEAT_NONE, false, false,
                                (new List<MetaNode>() {
                                    new MetaItemNode("code", MetaType.STRING, MetaNode.REQUIRED),
                                    new MetaItemNode("display", MetaType.STRING, MetaNode.REQUIRED)
                                }))
                        }))
                })
            );
            // The self-reference lets nested response items at any depth use the same schema,
            // matching the recursion in CopyAnswers.
            itemMeta.PutNode(itemMeta);            // set recursible

        // A separate repeating displayItem group pairs question and answer text with the same
        // answer structure.
        MetaGroupNode displayItemMeta = new MetaGroupNode("displayItem", MetaNode.REPEAT_TRUE, false, false,
                (new List<MetaNode>() {
                    new MetaItemNode("linkId", MetaType.STRING, MetaNode.REQUIRED),
                    new MetaItemNode("questionText", MetaType.STRING),
                    new MetaItemNode("answerText", MetaType.STRING),
                    new MetaGroupNode("answer", MetaNode.REPEAT_TRUE, false, false,
                        (new List<MetaNode>() {
                            new MetaItemNode("valueBoolean", MetaType.BOOLEAN),
                            new MetaItemNode("valueInteger", MetaType.INTEGER),
                            new MetaItemNode("valueDecimal", MetaType.DOUBLE),
                            new MetaItemNode("valueString", MetaType.STRING),
                            new MetaGroupNode("valueCoding", MetaNode.REPEAT_NONE, false, false,
                                (new List<MetaNode>() {
                                    new MetaItemNode("code", MetaType.STRING, MetaNode.REQUIRED),
                                    new MetaItemNode("display", MetaType.STRING, MetaNode.REQUIRED)
                                }))
                            }))
                }));

            // Single-instance root of the response schema. It declares the fields PostParse
            // writes, namely questionnaire, authored and the subject and source references, as
            // well as id and patient, which PostParse removes.
            MetaGroupNode qResponseMeta = new MetaGroupNode("" , MetaNode.CARD_INSTANCE, false, false,
                (new List<MetaNode>() {
                    new MetaItemNode("id", MetaType.STRING),
                    new MetaItemNode("questionnaire", MetaType.STRING),
                    new MetaGroupNode("subject", MetaNode.REPEAT_NONE,
                        (new List<MetaNode>()
                        {
                            new MetaItemNode("type", MetaType.STRING),
                            new MetaItemNode("reference", MetaType.STRING)
                        })),
                    new MetaItemNode("authored", MetaType.STRING),
                    new MetaGroupNode("author", MetaNode.REPEAT_NONE,
                        (new List<MetaNode>()
                        {
                            new MetaItemNode("reference", MetaType.STRING)
                        })),
                    new MetaGroupNode("source", MetaNode.REPEAT_NONE,
                        (new List<MetaNode>()
                        {
                            new MetaItemNode("type", MetaType.STRING),
                            new MetaItemNode("reference", MetaType.STRING)
                        })),
                    new MetaItemNode("patient", MetaType.STRING),
                    itemMeta,
                    displayItemMeta
                }));
            return qResponseMeta;
        }
    }
}
