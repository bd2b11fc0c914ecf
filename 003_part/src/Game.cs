using System;

internal partial class Program
{
	void onTick()
	{
		throw new NotImplementedException();
	}

	void SCR_draw()
	{
		throw new NotImplementedException();
	}

	void SCR_setName(sbyte x, sbyte y, byte name)
	{
		throw new NotImplementedException();
	}

	void createMap()
	{
		throw new NotImplementedException();
	}

	void clearState()
	{
		throw new NotImplementedException();
	}
}
