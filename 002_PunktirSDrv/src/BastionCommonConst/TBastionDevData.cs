namespace BastionCommonConst
{
}
