using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml.Linq;

namespace NextHostSrv
{
    /// <summary>
    /// Il formatter web di Mono lega un solo parametro di un corpo JSON wrapped: per le operazioni
    /// con più parametri, tutti nel corpo, ognuno è letto per nome dall'oggetto JSON. Le altre
    /// operazioni restano al formatter di base.
    /// </summary>
    internal class WrappedJsonBehavior : WebHttpBehavior
    {
        protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            MessagePartDescriptionCollection parti = operationDescription.Messages[0].Body.Parts;
            if (parti.Count > 1)
                return new FormatterPerNome(parti);
            return base.GetRequestDispatchFormatter(operationDescription, endpoint);
        }

        private class FormatterPerNome : IDispatchMessageFormatter
        {
            private MessagePartDescriptionCollection parti;

            public FormatterPerNome(MessagePartDescriptionCollection parti)
            {
                this.parti = parti;
            }

            public void DeserializeRequest(Message message, object[] parameters)
            {
                // Il JSON arriva come XML: <root type="object"><header type="string">...</header>...
                XElement corpo = XElement.Load(message.GetReaderAtBodyContents());
                for (int i = 0; i < parameters.Length; i++)
                    parameters[i] = (string)corpo.Element(parti[i].Name);
            }

            /// <summary>
            /// La risposta è serializzata dal formatter di risposta di WebHttpBehavior.
            /// </summary>
            public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
            {
                throw new NotSupportedException();
            }
        }
    }
}
