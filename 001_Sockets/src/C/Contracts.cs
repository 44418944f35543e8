namespace C
{
    public class FeatureSetting
    {
    }

    public enum ProductEdition
    {
    }

    public interface IRequest
    {
    }

    public interface IResponse
    {
    }
}
