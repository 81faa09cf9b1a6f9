using System.Runtime.Serialization;
using System.ServiceModel;
using Melvitia.Exceptions;
using Xunit;

public class ExceptionsTests
{
    static readonly string nl = Environment.NewLine;

    static CommServiceFaultDetail RoundTrip(CommServiceFaultDetail detail)
    {
        var serializer = new DataContractSerializer(typeof(CommServiceFaultDetail));
        using var ms = new MemoryStream();
        serializer.WriteObject(ms, detail);
        ms.Position = 0;
        return (CommServiceFaultDetail)serializer.ReadObject(ms)!;
    }

    [Fact]
    public void ExplainsDeviceErrorWithRelatedAndInnerExceptions()
    {
        var top = DevCommException.Create("top", new Exception("top-inner"), DevCommErrorEnum.CannotOpenCommIntf);
        top.AddRelatedException(DevCommException.Create("rel"));
        var explorer = new ExcExplorer(top);
        Assert.Equal("Cannot open the communication interface.", explorer.UserMessage);
        Assert.Equal($"- top{nl}  - rel{nl}- top-inner{nl}", explorer.AllMessages);
    }

    [Fact]
    public void DeviceErrorResponseFaultSurvivesSerializationAndIsExplained()
    {
        var exc = DevCommException.CreateErrorResponse(129, DeviceErrorResponseCodeDevTypeEnum.Multilogger);
        exc.AddRelatedException(DevCommException.Create("Port COM3 busy", DevCommErrorEnum.CannotOpenCommIntf));
        var fault = (FaultException<CommServiceFaultDetail>)ExcHelper.ExceptionToFault(exc);
        var detail = RoundTrip(fault.Detail);
        var explorer = new ExcExplorer(new FaultException<CommServiceFaultDetail>(detail, fault.Reason));
        Assert.Equal(DevCommErrorEnum.DeviceRespondedError, explorer.DevCommExcError);
        Assert.Equal("The device responded with an error: Device error code 129.", explorer.UserMessage);
        Assert.Equal(DevCommErrorEnum.CannotOpenCommIntf, ((DevCommExcDetail)detail).RelatedExceptions![0].Error);
    }

    [Fact]
    public void ExceptionToDetailPicksTheDerivedDetail()
    {
        var op = OperationException.Create("busy", null, OperationErrorEnum.SameOpInProgress);
        var detail = RoundTrip(ExcHelper.ExceptionToDetail(new Exception("outer", op)));
        Assert.IsType<CommServiceFaultDetail>(detail);
        Assert.Equal(OperationErrorEnum.SameOpInProgress, Assert.IsType<OperationExcDetail>(detail.InnerException).Error);
        var explorer = new ExcExplorer(ExcHelper.ExceptionToFault(op));
        Assert.Equal("The same operation is already in progress.", explorer.UserMessage);
        Assert.Equal(DevCommErrorEnum.NotAvailable, explorer.DevCommExcError);
    }

    [Fact]
    public void CreateRefusesDeviceRespondedError()
    {
        Assert.Throws<ArgumentException>(() => DevCommException.Create("x", DevCommErrorEnum.DeviceRespondedError));
    }

    [Theory]
    [InlineData(3, "RS logger error response status 3.")]
    [InlineData(99, "99")]
    public void ResponseCodeTextFallsBackToTheNumber(int code, string text)
    {
        Assert.Equal(text, ExcExplorer.DeviceErrorResponseCodeToMsg(code, DeviceErrorResponseCodeDevTypeEnum.RSLogger));
    }

    [Fact]
    public void FullDebugIndentsRelatedOneLevelAndNumbersTheirInnerFromOne()
    {
        var top = DevCommException.Create("top");
        var rel2 = DevCommException.Create("rel2", new Exception("rel2-inner"), DevCommErrorEnum.Unspecified);
        rel2.AddRelatedException(DevCommException.Create("rel2-rel"));
        top.AddRelatedException(DevCommException.Create("rel1"));
        top.AddRelatedException(rel2);
        string debug = new ExcExplorer(top).FullDebug;
        Assert.Contains($"{nl}        Message{nl}          rel2-rel{nl}", debug);
        Assert.Contains($"{nl}    Inner exception level (1){nl}", debug);
    }
}
