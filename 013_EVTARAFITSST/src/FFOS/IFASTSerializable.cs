namespace EVTARA.FIT.SST.FFOS
{
    /// <summary>
    /// Interface that classes implement in order to define their own serializaion path.
    /// </summary>
    public interface IFASTSerializable
    {

        /// <summary>
        /// Method that will be called by the serializer at the appropriate time to serialize the data into the 
        /// binary stream.
        /// </summary>
        /// <param name="writer"></param>
        void FASTSerialize(BinaryWriterEx writer);
    }
}
